/*
 * Supplies the platform hooks for an InputManager_Base subclass: DetectPlatform resets the editor,
 * webplayer and editor flags and then always reports Windows, CheckRecompile does nothing, and
 * GetExternalTools returns a new ExternalTools instance on each call.
 */
namespace Rewired {
    using System.Text.RegularExpressions;
    using System.ComponentModel;
    using Rewired.Platforms;
    using Rewired.Utils.Interfaces;
    using UnityEngine.Serialization;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class InputManager : InputManager_Base {

        protected override void DetectPlatform() {
            editorPlatform = EditorPlatform.None;
            platform = Platform.Unknown;
            webplayerPlatform = WebplayerPlatform.None;
            isEditor = false;

            string deviceName = string.Empty;
            string deviceModel = string.Empty;

            if(UnityEngine.SystemInfo.deviceName != null) deviceName = UnityEngine.SystemInfo.deviceName;
            if(UnityEngine.SystemInfo.deviceModel != null) deviceModel = UnityEngine.SystemInfo.deviceModel;

            // Windows
            platform = Platform.Windows;
        }

        protected override void CheckRecompile() {
        }
        
        protected override IExternalTools GetExternalTools() {
            return new Rewired.Utils.ExternalTools();
        }

        /// <summary>
        /// Returns true when the pattern matches either the device name or the device model,
        /// ignoring case; a match on the name skips the model check.
        /// </summary>
        private bool CheckDeviceName(string searchPattern, string deviceName, string deviceModel) {
            return Regex.IsMatch(deviceName, searchPattern, RegexOptions.IgnoreCase) || Regex.IsMatch(deviceModel, searchPattern, RegexOptions.IgnoreCase);
        }
    }
}
