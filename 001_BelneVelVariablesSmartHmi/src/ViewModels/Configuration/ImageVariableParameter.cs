/*
 * Edits a variable whose value names an image file. On Initialize it builds the selectable list: a
 * "no image" entry first, then one entry for each file in the configured folder that matches a
 * listed extension. ReadValue maps the stored, quoted string to a list entry by file name,
 * ignoring case. The select command opens a list popup, and its callback assigns the picked entry.
 * WriteValue first sends a StrClear expression for the variable, then writes the chosen name in
 * quotes, except for the two built-in entries.
 */
using BelneVel.Common.ApplicationServices.Popups;
using BelneVel.CoreUtil.Windows.Input;
using BelneVel.Variables.SmartHmi.Data;
using BelneVel.Variables.SmartHmi.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Windows.Input;
using System.Windows;
using BelneVel.Krl;
using System.Windows.Media.Imaging;
using BelneVel.SmartHMI.UIFrameworkServices.Graphics;

namespace BelneVel.Variables.SmartHmi.ViewModels.Configuration
{
    public class ImageVariableParameter : VariableParameter<ImageData>
    {
        /// <summary>
        /// Built once in the constructor and reused, so the equality checks in WriteValue compare
        /// against these instances by reference. Def_NoImage's Value is the empty string.
        /// </summary>
        ImageData Def_NoImage;
        ImageData Def_Unknow;

        public ImageVariableParameter(PageModel page) : base(page)
        {
            Def_NoImage = new ImageData() { Source = new BitmapImage(new Uri("/BelneVel.Variables.SmartHmi;component/Resources/NoImage.png", UriKind.RelativeOrAbsolute)), Value = "" };
            // Returned when the stored name matches no single file; its Value is null, so
            // ValidValue skips the length check for it.
            Def_Unknow = new ImageData() { Source = new BitmapImage(new Uri("/BelneVel.Variables.SmartHmi;component/Resources/UnknowImage.png", UriKind.RelativeOrAbsolute)), Value = null };
        }

        public override void Initialize(GroupModel group, BelneVel.Variables.SmartHmi.Configuration.ParameterConfigData config)
        {
            base.Initialize(group, config);

            // Guarantees ImageSelectorParams exists, so later reads of FolderPath and Extensions
            // do not need a null check here.
            if (Configuration.ImageSelectorParams == null)
                Configuration.ImageSelectorParams = new BelneVel.Variables.SmartHmi.Configuration.ImageSelectorConfigData();

            // The list is rebuilt on each Initialize, and Def_NoImage is always at index 0.
            availableImages = new List<ImageData>();
            availableImages.Add(Def_NoImage);
            if (!string.IsNullOrEmpty(Configuration.ImageSelectorParams.FolderPath) && System.IO.Directory.Exists(Configuration.ImageSelectorParams.FolderPath))
            {
                // Extensions may be separated by comma, pipe or semicolon: "png;jpg" gives the
                // patterns "*.png" and "*.jpg", searched only in the top folder.
                string[] extList = Configuration.ImageSelectorParams.Extensions.Split(new char[] { ',', '|', ';' });
                IEnumerable<string> allFiles = extList.SelectMany(ext => System.IO.Directory.GetFiles(Configuration.ImageSelectorParams.FolderPath, "*." + ext, SearchOption.TopDirectoryOnly));
                // This local shadows the field, which is why the next line uses this. to reach the
                // list. Bitmaps are loaded lazily, when AddRange enumerates.
                IEnumerable<ImageData> availableImages = allFiles.Select(imgfileFullPath => new ImageData() { Source = LoadAndInitBitmapImage(imgfileFullPath), Value = System.IO.Path.GetFileNameWithoutExtension(imgfileFullPath) });
                this.availableImages.AddRange(availableImages);
            }
        }

        /// <summary>
        /// Loads the file fully into memory and freezes the bitmap, so the file handle closes when
        /// the using block ends and the image can be shared across threads.
        /// </summary>
        private static BitmapImage LoadAndInitBitmapImage(string imagePath)
        {
            BitmapImage bitmap = new BitmapImage();
            using (FileStream fStream = File.OpenRead(imagePath))
            {
                bitmap.BeginInit();
                // OnLoad makes EndInit read the whole stream, which is required because the stream
                // is disposed right after.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = fStream;
                bitmap.EndInit();
                bitmap.Freeze();
            }

            return bitmap;
        }

        private List<ImageData> availableImages;
        public IEnumerable<ImageData> AvailableImages
        {
            get { return availableImages; }
        }

        /// <summary>
        /// Any exception, whether from reading the variable or from the lookup, gives the "no
        /// image" entry.
        /// </summary>
        public override object ReadValue()
        {
            ImageData imageData = null;

            try
            {
                // Surrounding double quotes are trimmed, so a stored "\"Logo\"" is looked up as
                // Logo.
                string valueString = Variableinfo.ConvertToString(true).Trim(new char[] { '"' });
                imageData = GetDataFromValue(valueString);
            }
            catch (System.Exception)
            {
                imageData = Def_NoImage;
            }

            return imageData;
        }

        public override string ValidValue(string propertyName, object value)
        {
            if ((value == null) || !(value is ImageData))
                return "NullValue";

            // Names may have up to 24 characters unless Configuration.MaxValue is set. A set value
            // is truncated to int, so 12.7 allows 12 characters, and a 13-character name returns
            // "UpperOutOfRangeChar".
            int maxValue = 24;
            if (!double.IsNaN(this.Configuration.MaxValue))
            {
                maxValue = ((int)this.Configuration.MaxValue);
            }
            ImageData data = (value as ImageData);
            if (data.Value != null && data.Value.Length > maxValue)
                return "UpperOutOfRangeChar";

            return null;
        }

        public override void WriteValue()
        {
            try
            {
                // The StrClear expression is sent before the checks below, so for the "no image"
                // and unknown entries it is the only thing written.
                Environment.LegacyKRCInterface.Robot.KRLVariables.ShowExpression("StrClear(" + Variableinfo.Name + ")");
                if (CurrentValue != null)
                {
                    if (CurrentValue == Def_NoImage)
                    {
                    }
                    else if (CurrentValue == Def_Unknow)
                    {
                    }
                    else
                    {
                        // Writes the file name without extension, wrapped in double quotes, as the
                        // raw value.
                        Variableinfo.RawValue = "\"" + CurrentValue.Value + "\"";
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        public override void OnTimerRefresh()
        {
            base.OnTimerRefresh();

            // Re-reads the value on each timer tick only when the configuration marks the
            // parameter as refreshed.
            if (this.Configuration.IsRefreshed)
                Update();
        }

        private ICommand selectButtonClick;

        public ICommand SelectButtonClick
        {
            get
            {
                if (selectButtonClick == null)
                {
                    selectButtonClick = new RelayCommand(
                        param =>
                        {
                            PrepareList(param);
                        });
                }
                return selectButtonClick;
            }
        }

        void PrepareList(object param)
        {
            // The command parameter must be the FrameworkElement that anchors the popup. Its
            // resources supply the item template.
            FrameworkElement targetElement = param as FrameworkElement;

            DataTemplate listItemTemplate = targetElement.TryFindResource("ImageSelectorItemTemplate") as DataTemplate;

            Dictionary<string, object> listSettings = new Dictionary<string, object>();
            listSettings.Add("ItemTemplate", listItemTemplate);

            // IndexOf compares by reference, since ImageData does not override Equals. Def_Unknow
            // is never in the list, so an unknown value opens the popup with -1 selected.
            int currentSelectedItem = availableImages.IndexOf(CurrentValue);

            Environment.PopupManager.OpenListSelectorPopup(new WPFInputControl(targetElement), AvailableImages.ToArray(),
                currentSelectedItem, listSettings, Callback, this);
        }

        private void Callback(PopupEvent popupEvent, object callerData, object result)
        {
            // The popup indexes the array copied from availableImages in the same order, so a
            // confirmed index maps straight back into the list. Any other event or a non-int
            // result changes nothing.
            int currentSelectedItem = (result is int) ? (int)result : -1;
            if (popupEvent == PopupEvent.Confirmed && (currentSelectedItem != -1))
            {
                this.CurrentValue = availableImages[currentSelectedItem];
            }
        }

        private ImageData GetDataFromValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return Def_NoImage;

            // Matches by name ignoring case and requires exactly one hit. Files "Logo.png" and
            // "Logo.jpg" both have the Value "Logo", so that name gives Def_Unknow.
            var matchItem = availableImages.Where(di => di.Value.Equals(value, StringComparison.InvariantCultureIgnoreCase));
            if (matchItem != null && matchItem.Count() == 1)
            {
                return matchItem.First();
            }
            return Def_Unknow;
        }
    }

    /// <summary>
    /// Pairs a loaded bitmap with the file name it came from. It has no Equals override, so list
    /// lookups in this file compare instances.
    /// </summary>
    public class ImageData
    {
        public BitmapImage Source { get; set; }
        public string Value { get; set; }
    }
}
