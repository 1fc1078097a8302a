/*
 * Loads the control from the XML file named by the first argument, writes its load report to the
 * console, then applies the size and position parsed from the node and shows the control alone in
 * a form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Jalberex.Ihmp.LibraryTraca;

namespace Jalberex.Ihmp.Example
{
    /// <summary>
    /// Does the part of the Milavik Ihmp host: loads the control from the XML file args[0] and shows it
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(args[0]);
            IhmpExtratcPeriodTraca control = new IhmpExtratcPeriodTraca();
            StringWriter strWr = new StringWriter();
            control.LoadXml(doc.DocumentElement, strWr);
            Console.Write(strWr.ToString());

            // int.Parse throws on any value that isn't a whole number, an empty string included.
            control.SetWidthControl(int.Parse(control.Largeur));
            control.SetHeightControl(int.Parse(control.Hauteur));
            control.SetLocationControl(new Point(int.Parse(control.PosX), int.Parse(control.PosY)));

            Form form = new Form();
            // Right plus Left leaves the same margin on both sides: with PosX 5 and width 600,
            // Left is 5 and Right 605, so the client area is 610 wide.
            form.ClientSize = new Size(control.Right + control.Left, control.Bottom + control.Top);
            form.Controls.Add(control.GetControl());
            Application.Run(form);
        }
    }
}
