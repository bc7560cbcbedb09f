/*
 * Settings the plug-in reads through IPluginConfig; the bonus write-off, the cheque processor and
 * SMS verification of phone check-ins start enabled, and both server addresses start empty.
 */
using SailPlayPlugin.App.Interfaces;

namespace SailPlayPlugin.App.Models
{
    /// <summary>
    /// Настройки плагина (файл SailPlayPlugin.config.xml в папке настроек iikoFront)
    /// </summary>
    public class PluginConfig : IPluginConfig
    {
        public bool EnabledBonusWriteOff { get; set; } = true;
        public bool EnabledChequeProcessor { get; set; } = true;
        /// <summary>
        /// True switches the plug-in's log from Information to Debug level.
        /// </summary>
        public bool IsEnabledExtendedLogging { get; set; }
        public bool IsEnabledPhoneCheckinSmsVerefication { get; set; } = true;
        public int PinCode { get; set; }
        public string SailPlayServer { get; set; } = string.Empty;
        public int StoreDepartmentId { get; set; }
        public int StoreDepartmentKey { get; set; }
        public string UpdateServer { get; set; } = string.Empty;
    }
}
