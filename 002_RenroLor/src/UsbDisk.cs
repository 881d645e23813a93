/*
 * Locates the removable drive that holds the application's data folder and keeps its state in one
 * lazily created shared instance. The constructor and Reload both run CheckDrive, which picks the
 * first removable drive that qualifies and whose data folder can be created. DatabaseFolder builds
 * and creates the folder path from the stored drive letter, or returns the trial backup folder.
 * CheckDriveWMI offers a second route through WMI that also fills vendor, product and serial
 * number.
 */
using System;
using System.IO;
using System.Management;

namespace RenroLor
{
    public class UsbDisk
    {
        /// <summary>
        /// Shared instance, created by the first GetInstance call, whose constructor scans the
        /// drives.
        /// </summary>
        private static UsbDisk that;

        /// <summary>
        /// Marker file looked for at the root of each removable drive when the token is
        /// hardware-backed.
        /// </summary>
        private const string fileToCheck = "myWELLEMEX.jpg"; //existuje jen v HW tokenech

        private UsbDisk() 
        {
            this.CheckDrive();
        }

        public string SerialNumber { get; private set; }
        public string Vendor { get; private set; }
        public string Product { get; private set; }
        public string DriveLetter { get; private set; }
        public bool IsConnected { get; private set; }

        public static UsbDisk GetInstance()
        {
            if (that != null)
                return that;

            that = new UsbDisk();
            return that;
        }

        public string DatabaseFolder()
        {
            return this.DatabaseFolder(false);
        }
        /// <summary>
        /// Returns the trial backup folder, or the drive letter plus the data folder (e.g. E:\
        /// followed by Constants.usbDataFolder), creating it when missing. An empty string signals
        /// that the folder could not be created, which CheckDrive treats as an unusable drive.
        /// </summary>
        public string DatabaseFolder(bool trial)
        {
            string folder;
            
            if (trial)
            {
                folder = Constants.backupTrialFolder;
            }
            else
            {
                folder = this.DriveLetter + Constants.usbDataFolder;
            }

            try
            {
                if(!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                return folder;
            }
            catch (Exception ex)
            {
                Log.Write("UsbDisk.DatabaseFolder:" + folder, LogErrorLevel.CriticalError, ex);
                return "";
            }

        }

        public void Reload()
        {
            this.CheckDrive();
        }

        private void CheckDrive()
        {
            // Reset first so a scan that finds nothing reports disconnected; DriveLetter keeps the
            // last drive tried.
            this.IsConnected = false;
            try
            {
                foreach (DriveInfo dr in System.IO.DriveInfo.GetDrives())
                {
                    if (dr.DriveType == System.IO.DriveType.Removable)
                    {
                        // In hardware mode a removable drive without the marker file is skipped.
                        if (Token.IsHw() && !File.Exists(Path.Combine(dr.Name , fileToCheck)))
                        {
                            continue;
                        }
                        this.IsConnected = true;
                        this.DriveLetter = dr.Name;

                        // Creating the data folder doubles as a usability test: on failure the
                        // drive is rejected and the scan moves on to the next removable drive.
                        if(string.IsNullOrEmpty(this.DatabaseFolder(false)))
                        {
                            this.IsConnected = false;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any enumeration error is logged and leaves IsConnected as it was set so far.
                Log.Write("CheckDrive#120" , LogErrorLevel.CriticalError , ex);
            }
            
            
        }

        /// <summary>
        /// Walks USB disk drives to their partitions and then to their logical disks through WMI
        /// associations, and stops at the first logical disk found.
        /// </summary>
        private void CheckDriveWMI()
        {
            this.IsConnected = false;
            this.DriveLetter = string.Empty;

            ManagementObjectCollection drives = new ManagementObjectSearcher("select * from Win32_DiskDrive where InterfaceType='USB'").Get();

            foreach (ManagementObject drive in drives)
            {

                ManagementObjectCollection partitions = new ManagementObjectSearcher(
                    "ASSOCIATORS OF {Win32_DiskDrive.DeviceID='"
                    + drive["DeviceID"]
                  + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition").Get();

                foreach (ManagementObject partition in partitions)
                {

                    ManagementObjectCollection logicalDrives = new ManagementObjectSearcher(
                        "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='"
                      + partition["DeviceID"]
                      + "'} WHERE AssocClass = Win32_LogicalDiskToPartition").Get();

                    foreach (ManagementObject logicalDrive in logicalDrives)
                    {
                        //disk connected and get letter of disk
                        this.IsConnected = true;
                        this.DriveLetter = logicalDrive["Name"].ToString();

                        //parsing vendor, product, serial from logical drive
                        var r2 = drive["PNPDeviceID"];

                        // PNPDeviceID is split on backslashes: the middle part holds type, vendor,
                        // product and revision joined by '&', and the last part holds the serial
                        // followed by '&0'. E.g. USBSTOR\DISK&VEN_A&PROD_B&REV_1\123&0 gives
                        // vendor VEN_A, product PROD_B and serial 123.
                        String[] strParts = r2.ToString().Split(new char[] { '\\' });
                        String[] pidVid = strParts[1].Split(new char[] { '&' }); //vendor, product, revision
                        String[] serial = strParts[2].Split(new char[] { '&' }); // serial number and 0
                        this.Vendor = pidVid[1];
                        this.Product = pidVid[2];
                        this.SerialNumber = serial[0];
                        return;
                    }
                }
            }
        }
        
    }
}
