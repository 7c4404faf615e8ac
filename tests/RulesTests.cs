/*
 * Unit tests of the local store, the token expiry check and the bindable picker, with no server or
 * screen. xUnit builds a new instance per test, so each test gets its own XDG_DATA_HOME folder.
 * The assembly attribute turns off parallel runs because that variable is process-wide and AppTest
 * sets it too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlsaLix.Classes;
using AlsaLix.Controls;
using AlsaLix.Services;
using AlsaLix.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlsaLix.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the local store, the token's expiry and the value picker.
    /// </summary>
    public class RulesTests
    {
        public RulesTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "alsalix-" + Guid.NewGuid()));
        }

        [Fact]
        public void DataServiceKeepsOneUserAndOneTokenAndSaveReplacesTheTable()
        {
            // A second insert replaces the first, so one user and one token remain and the latest
            // is returned.
            var data = new DataService();
            data.InsertUser(new UserRequest { UserId = "A", DisplayName = "Ana" });
            data.InsertUser(new UserRequest { UserId = "B", DisplayName = "Beto" });
            data.InsertToken(new TokenService { AccessToken = "t1", ExpiresOn = DateTime.Now });
            data.InsertToken(new TokenService { AccessToken = "t2", ExpiresOn = DateTime.Now });

            Assert.Equal("Beto", data.GetUser().DisplayName);
            Assert.Single(data.Get<UserRequest>(false));
            Assert.Equal("t2", data.GetToken().AccessToken);
            Assert.Single(data.Get<TokenService>(false));

            // Save swaps the whole table for the list given, and an empty list empties it.
            data.Save(new List<UserRequest> { new UserRequest { UserId = "C" }, new UserRequest { UserId = "D" } });
            Assert.Equal(new[] { "C", "D" }, data.Get<UserRequest>(false).Select(u => u.UserId).OrderBy(i => i));
            data.Save(new List<UserRequest>());
            Assert.Empty(data.Get<UserRequest>(false));
        }

        [Fact]
        public void TokenIsValidUntilItsStoredExpiryInLocalTime()
        {
            var validation = new ValidationService();
            var data = new DataService();
            // With no token stored, the check passes.
            Assert.True(validation.ValidationToken());

            // The two expiries sit one minute after and one second before UtcNow minus five hours.
            // They pass only where the clock ValidationToken compares against runs five hours
            // behind UTC.
            data.InsertToken(new TokenService { AccessToken = "t", ExpiresOn = DateTime.UtcNow.AddHours(-5).AddMinutes(1) });
            Assert.True(validation.ValidationToken());

            data.InsertToken(new TokenService { AccessToken = "t", ExpiresOn = DateTime.UtcNow.AddHours(-5).AddSeconds(-1) });
            Assert.False(validation.ValidationToken());
        }

        [Fact]
        public void BindablePickerMapsValueAndItem()
        {
            var admin = new AdminItemViewModel();
            var picker = new BindablePicker { DisplayMemberPath = "Description", SelectedValuePath = "Id" };
            picker.ItemsSource = admin.Months;

            // Setting the value selects the month whose Id is 3, shown as Marzo. Index 11 maps
            // back to Id 12, and index -1 gives a null value.
            picker.SelectedValue = 3;
            Assert.Equal("Marzo", picker.Items[picker.SelectedIndex]);

            picker.SelectedIndex = 11;
            Assert.Equal(12, picker.SelectedValue);

            picker.SelectedIndex = -1;
            Assert.Null(picker.SelectedValue);
        }
    }
}
