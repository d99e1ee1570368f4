// Replacement for the EasyStorage library (an outside XNA storage library no registry serves),
// with only the members the game calls. It reads and writes real files, one folder per container
// under the user's local application data folder. A PC has one storage device, so the prompt
// takes it without asking.
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public delegate void FileAction(Stream stream);

    public enum SaveDeviceEventResponse
    {
        Force
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public interface ISaveDevice
    {
        bool FileExists(string containerName, string fileName);
        bool Load(string containerName, string fileName, FileAction loadAction);
        bool Save(string containerName, string fileName, FileAction saveAction);
    }

    public class SharedSaveDevice : GameComponent, ISaveDevice
    {
        private bool prompt_pending;
        private string root;

        public event EventHandler<EventArgs> DeviceSelected;
        // One fixed device: the selector cannot be cancelled and the device never goes away.
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;

        public SharedSaveDevice()
            : base(null)
        {
        }

        /// <summary>
        /// The device is taken on the next Update, where DeviceSelected is raised, so the caller
        /// can finish its own set-up first.
        /// </summary>
        public void PromptForDevice()
        {
            prompt_pending = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (prompt_pending)
            {
                prompt_pending = false;
                root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                if (DeviceSelected != null)
                {
                    DeviceSelected(this, EventArgs.Empty);
                }
            }
        }

        private string file_path(string containerName, string fileName)
        {
            return Path.Combine(root, containerName, fileName);
        }

        public bool FileExists(string containerName, string fileName)
        {
            return File.Exists(file_path(containerName, fileName));
        }

        /// <summary>
        /// False when the file is missing or cannot be read or parsed.
        /// </summary>
        public bool Load(string containerName, string fileName, FileAction loadAction)
        {
            try
            {
                using (FileStream stream = File.OpenRead(file_path(containerName, fileName)))
                {
                    loadAction(stream);
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
            {
                return false;
            }
        }

        public bool Save(string containerName, string fileName, FileAction saveAction)
        {
            try
            {
                Directory.CreateDirectory(Path.Combine(root, containerName));
                using (FileStream stream = File.Create(file_path(containerName, fileName)))
                {
                    saveAction(stream);
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
