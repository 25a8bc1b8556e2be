using System.Management;

namespace UltraStation.Common
{
    /// <summary>
    /// USB hot-plug watching and device lookup through WMI.
    /// </summary>
    public class USB
    {
        private ManagementEventWatcher _insertWatcher;
        private ManagementEventWatcher _removeWatcher;

        /// <summary>
        /// Starts WMI watchers for USB devices being plugged in and pulled out, polled every
        /// withinInterval. Each handler gets the watcher as sender, and an event whose class is
        /// __InstanceCreationEvent or __InstanceDeletionEvent. Returns false if WMI refuses.
        /// </summary>
        public bool AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
        {
            try
            {
                ManagementScope scope = new ManagementScope("root\\CIMV2");
                scope.Options.EnablePrivileges = true;
                if (usbInsertHandler != null)
                {
                    _insertWatcher = new ManagementEventWatcher(scope, new WqlEventQuery("__InstanceCreationEvent", withinInterval, "TargetInstance isa 'Win32_USBControllerDevice'"));
                    _insertWatcher.EventArrived += usbInsertHandler;
                    _insertWatcher.Start();
                }
                if (usbRemoveHandler != null)
                {
                    _removeWatcher = new ManagementEventWatcher(scope, new WqlEventQuery("__InstanceDeletionEvent", withinInterval, "TargetInstance isa 'Win32_USBControllerDevice'"));
                    _removeWatcher.EventArrived += usbRemoveHandler;
                    _removeWatcher.Start();
                }
                return true;
            }
            catch (Exception)
            {
                _insertWatcher?.Stop();
                _removeWatcher?.Stop();
                return false;
            }
        }

        /// <summary>
        /// The present devices of one setup class, for example the USB test and measurement class;
        /// null when WMI cannot be asked.
        /// </summary>
        public static PnPEntityInfo[] WhoPnPEntity(Guid ClassGuid)
        {
            try
            {
                string query = "SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"" + ClassGuid.ToString("B") + "\"";
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                List<PnPEntityInfo> entities = new List<PnPEntityInfo>();
                foreach (ManagementObject entity in searcher.Get())
                {
                    entities.Add(new PnPEntityInfo()
                    {
                        PnPDeviceID = entity["PNPDeviceID"] as string,
                        Name = entity["Name"] as string,
                        ClassGuid = ClassGuid
                    });
                }
                return entities.ToArray();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
