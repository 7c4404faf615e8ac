/*
 * The picker keeps SelectedIndex and SelectedValue in step in both directions. A change of index
 * runs the constructor's handler, which maps the chosen item to a value through ValueOf. A change
 * of SelectedValue or of ItemsSource runs SelectItem, which scans the items for the first one
 * whose value equals it. ValueOf reads the member named by SelectedValuePath by reflection, or
 * uses the item itself when no path is set.
 */
using System.Reflection;
using Xamarin.Forms;

namespace AlsaLix.Controls
{
    /// <summary>
    /// A Picker whose choice is bound by value: choosing an item writes its SelectedValuePath
    /// value to SelectedValue, and setting SelectedValue selects its item. DisplayMemberPath names
    /// the member shown for each item.
    /// </summary>
    public class BindablePicker : Picker
    {
        #region Propiedades

        /// <summary>
        /// Each new path replaces ItemDisplayBinding with a binding to that member, so every item's
        /// text is read from it.
        /// </summary>
        public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(
            nameof(DisplayMemberPath), typeof(string), typeof(BindablePicker),
            propertyChanged: (bindable, oldValue, newValue) => ((BindablePicker)bindable).ItemDisplayBinding = new Binding((string)newValue));

        public static readonly BindableProperty SelectedValuePathProperty = BindableProperty.Create(
            nameof(SelectedValuePath), typeof(string), typeof(BindablePicker));

        /// <summary>
        /// TwoWay by default, so a view model bound here receives the user's choice without setting
        /// a binding mode.
        /// </summary>
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(
            nameof(SelectedValue), typeof(object), typeof(BindablePicker), defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((BindablePicker)bindable).SelectItem());

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        public string SelectedValuePath
        {
            get { return (string)GetValue(SelectedValuePathProperty); }
            set { SetValue(SelectedValuePathProperty, value); }
        }

        public object SelectedValue
        {
            get { return GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        #endregion

        #region Constructors

        public BindablePicker()
        {
            // SelectedIndex -1 leaves no item, so SelectedValue is cleared.
            SelectedIndexChanged += (sender, e) => SelectedValue = ValueOf(SelectedItem);
        }

        #endregion

        #region Metodos

        object ValueOf(object item)
        {
            if (item == null || string.IsNullOrEmpty(SelectedValuePath))
            {
                return item;
            }

            // SelectedValuePath must name a public property of every item; otherwise
            // GetRuntimeProperty finds nothing and the GetValue call throws.
            return item.GetType().GetRuntimeProperty(SelectedValuePath).GetValue(item);
        }

        void SelectItem()
        {
            int index = -1;
            // A null ItemsSource ends the loop at once and leaves index -1. Example: items with Id
            // 1, 2 and 3, path "Id" and SelectedValue 2 give index 1. object.Equals compares boxed
            // values, so the value must be of the property's type: a long 2 does not match an int
            // Id of 2.
            for (int i = 0; ItemsSource != null && i < ItemsSource.Count; i++)
            {
                if (Equals(ValueOf(ItemsSource[i]), SelectedValue))
                {
                    index = i;
                    break;
                }
            }

            // The index change raises SelectedIndexChanged, which writes the found item's value
            // back; that value equals the one already set.
            SelectedIndex = index;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The items may arrive after the value: the value's item is selected then.
            if (propertyName == ItemsSourceProperty.PropertyName)
            {
                SelectItem();
            }
        }

        #endregion
    }
}
