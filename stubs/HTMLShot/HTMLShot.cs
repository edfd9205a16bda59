// Stand-in for the HTMLShot add-on, the HTML renderer that the dashboard installs under Addons\HTMLShot\DLL\
// and that can't be had here: it draws the widget's HTMLString (else its FullPath) as plain text on a white
// bitmap sized to the text, so that DestinationPDF has a screenshot to place.
using System;
using System.Collections.Generic;
using System.Drawing;
using ExportToPDF;

namespace HTMLShot
{
    public class HTMLShot : IExporter
    {
        public object DrawFile(object parameters)
        {
            var widget = (Dictionary<string, object>)parameters;
            object text;
            if (!widget.TryGetValue("HTMLString", out text) || text == null)
                widget.TryGetValue("FullPath", out text);
            string value = Convert.ToString(text);

            using (var font = new Font(FontFamily.GenericSansSerif, 12))
            {
                Size size;
                using (var probe = new Bitmap(1, 1))
                using (var measure = Graphics.FromImage(probe))
                    size = Size.Ceiling(measure.MeasureString(value, font));

                var bmp = new Bitmap(Math.Max(size.Width, 1), Math.Max(size.Height, 1));
                using (var gfx = Graphics.FromImage(bmp))
                {
                    gfx.Clear(Color.White);
                    gfx.DrawString(value, font, Brushes.Black, 0, 0);
                }
                return bmp;
            }
        }

        public bool Save(object parameters)
        {
            throw new NotSupportedException();
        }

        public string GetFileName()
        {
            throw new NotSupportedException();
        }
    }
}
