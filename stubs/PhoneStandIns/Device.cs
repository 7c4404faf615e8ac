// Stands in for the Android head's device services: the push registration (no push service here)
// and the device's system version (a fixed Android API level).
using AlsaLix.Interfaces;

namespace PhoneStandIns
{
    public sealed class RegisterDevice : IRegisterDevice
    {
        void IRegisterDevice.RegisterDevice() => FormsPlatform.Out.WriteLine("[Push] Dispositivo registrado para notificaciones (sin servicio de push real)");
    }

    public sealed class VersionValidated : IVersionValidated
    {
        /// <summary>The stand-in device's Android API level (Android 9).</summary>
        public const int ApiLevel = 28;

        /// <summary>True from Lollipop (API 21) on, as the device answers.</summary>
        public bool BuildVersion() => ApiLevel >= 21;
    }
}
