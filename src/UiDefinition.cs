using System;
using System.Linq;
using System.Xml.Linq;

using Stardock.ApplicationServices;

namespace DorlaBex
{
    /// <summary>
    /// One UI of the product's UiDefinitions.xml: its kind, page and size.
    /// </summary>
    class UiDefinition
    {
        public enum UiType
        {
            Dialog,
            Frame,
            Popup
        }

        public UiType Type { get; private set; }
        public string Url { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool AlwaysOnTop { get; private set; }
        public int TitleBarHeight { get; private set; }
        public int TimeoutSeconds { get; private set; }

        /// <summary>
        /// Finds the UI that startUi names, or null when there is none. The part of startUi after
        /// the name, such as "?size=5#exeupdate", is appended to the Url.
        /// </summary>
        public static UiDefinition Load(string startUi)
        {
            int nameEnd = startUi.IndexOfAny(new char[] { '?', '#' });
            string name = nameEnd < 0 ? startUi : startUi.Substring(0, nameEnd);
            string suffix = nameEnd < 0 ? "" : startUi.Substring(nameEnd);

            XElement ui;
            using (SASFileStream stream = new SASFileStream("UiDefinitions.xml"))
            {
                if (!stream.Valid)
                    return null;

                ui = XDocument.Load(stream).Root.Elements("Ui").FirstOrDefault(e => (string)e.Attribute("Name") == name);
            }

            if (ui == null)
                return null;

            return new UiDefinition
            {
                Type = (UiType)Enum.Parse(typeof(UiType), (string)ui.Attribute("Type") ?? "Dialog", true),
                Url = (string)ui.Attribute("Url") + suffix,
                Width = (int?)ui.Attribute("Width") ?? 0,
                Height = (int?)ui.Attribute("Height") ?? 0,
                AlwaysOnTop = (bool?)ui.Attribute("AlwaysOnTop") ?? false,
                TitleBarHeight = (int?)ui.Attribute("TitleBarHeight") ?? 0,
                TimeoutSeconds = (int?)ui.Attribute("TimeoutSeconds") ?? 0
            };
        }
    }
}
