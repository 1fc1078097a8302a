/*
 * Tests the traceability control by deriving from it, so each test instance is a fresh control
 * that can read its protected fields and click them. A TCP remoting channel is registered once on
 * a free loopback port. fConnecter fills a new temporary folder with three day files, publishes a
 * ServerTracaFolder for it under the folder's name, and loads the control with that URL. The tests
 * then check the layout, default texts, the date lists, how start and stop stay ordered,
 * extraction and reconnection.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Windows.Forms;
using System.Xml;
using Jalberex.ServerTraca;
using Xunit;

namespace Jalberex.Ihmp.LibraryTraca.Tests
{
    /// <summary>
    /// Each test is a control of its own, so that it reaches the protected fields and clicks them
    /// </summary>
    public class IhmpExtratcPeriodTracaTests : IhmpExtratcPeriodTraca
    {
        private const string _Textes = "<BPStart>Du</BPStart><BPStop>Au</BPStop><BPExtract>Extraire</BPExtract>";
        /// <summary>
        /// A static initializer runs once for the type, so the channel is registered a single time
        /// for all tests.
        /// </summary>
        private static readonly int _Port = fOuvrirCanal();
        private StringWriter _StrWr = new StringWriter();

        #region Outils

        private static int fOuvrirCanal()
        {
            // Port 0 lets the system choose a free port; the listener is stopped to release it
            // before the channel binds to it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            ChannelServices.RegisterChannel(new TcpChannel(port), false);
            return port;
        }

        private void fCharger(string url, string textes)
        {
            XmlDocument doc = new XmlDocument();
            // Width, Height and Row come back as Largeur, Hauteur and IDRow.
            doc.LoadXml("<Traca PosX=\"5\" PosY=\"6\" Width=\"600\" Height=\"30\" Row=\"2\" URL=\"" + url + "\">" + textes + "</Traca>");
            LoadXml(doc.DocumentElement, _StrWr);
        }

        /// <summary>
        /// Loads the control with the URL of a new folder of three day files, served unless servir is false
        /// </summary>
        private string fConnecter(bool servir = true)
        {
            // A GUID name keeps each test's folder, and so its remoting URI on the shared channel,
            // apart from the others.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            for (int jour = 1; jour <= 3; jour++)
                File.WriteAllLines(Path.Combine(folder, "2026120" + jour + ".csv"), new string[] { "jour" + jour + ";a", "jour" + jour + ";b" });
            if (servir)
                fServir(folder);
            fCharger("tcp://localhost:" + _Port + "/" + Path.GetFileName(folder), _Textes);
            return folder;
        }

        private static void fServir(string folder)
        {
            // The URI is the folder name, matching the last part of the URL built in fConnecter.
            RemotingServices.Marshal(new ServerTracaFolder(folder), Path.GetFileName(folder));
        }

        private void fAssertConnecte()
        {
            Assert.Equal(Color.Green, _PAEtatServer.BackColor);
            foreach (ComboBox dates in new ComboBox[] { _CBStartDate, _CBStopDate })
                Assert.Equal(new object[] { "01/12/2026", "02/12/2026", "03/12/2026" }, dates.Items.Cast<object>());
        }

        private void fAssertEchec()
        {
            Assert.Equal(Color.Red, _PAEtatServer.BackColor);
            Assert.Equal("Connexion failed", _MessageActions.Text);
        }

        #endregion

        [Fact]
        public void LoadXmlLaysOutTheNodeTextsAndShowsFailureWithoutUrl()
        {
            fCharger("", _Textes);
            SetWidthControl(600);
            SetHeightControl(30);
            Panel parent = new Panel();
            parent.Controls.Add(new Label());
            parent.Controls.Add(this);
            SetLocationControl(new Point(5, 6));
            SetPosZ();

            Assert.Equal(new string[] { "5", "6", "600", "30", "2", "" }, new string[] { PosX, PosY, Largeur, Hauteur, IDRow, _URLServerTraca });
            Assert.Equal(new string[] { "Du", "Au", "Extraire" }, new string[] { _LBLStart.Text, _LBLStop.Text, _PBExtract.Text });
            Control[] ordre = { _LBLStart, _CBStartDate, _LBLStop, _CBStopDate, _PBExtract, _PAEtatServer };
            // Six controls fill the 600 pixels with 2-pixel gaps, labels half as wide as the rest:
            // 0+59=59, then 61; 61+118=179, then 181; and so on up to 482+118=600. Height is 28 of
            // the 30, but combo boxes keep their own height.
            int[] x = { 0, 61, 181, 242, 362, 482 };
            int[] largeurs = { 59, 118, 59, 118, 118, 118 };
            for (int i = 0; i < ordre.Length; i++)
            {
                Assert.Same(this, ordre[i].Parent);
                Assert.Equal(new Rectangle(x[i], 0, largeurs[i], ordre[i] is ComboBox ? ordre[i].Height : 28), ordre[i].Bounds);
            }
            Assert.Equal(9f, _PBExtract.Font.SizeInPoints, 3);
            Assert.Equal(new Point(5, 6), Location);
            // The control was added after the label, so index 0 shows that SetPosZ brought it to
            // the front.
            Assert.Equal(0, parent.Controls.GetChildIndex(this));
            fAssertEchec();
            Assert.Empty(_CBStartDate.Items);
            Assert.Empty(_CBStopDate.Items);
            // Every attribute and text node is present, so nothing is reported even though the
            // connection failed.
            Assert.Equal("", _StrWr.ToString());
        }

        [Fact]
        public void MissingTextsGiveDefaultsAndAreReported()
        {
            // Without text nodes, each text takes a default and its name is written to the report.
            fCharger("", "");
            SetWidthControl(600);

            Assert.Equal(new string[] { "START : ", "STOP : ", "EXTRACT" }, new string[] { _LBLStart.Text, _LBLStop.Text, _PBExtract.Text });
            Assert.Contains("BPStart", _StrWr.ToString());
            Assert.Contains("BPStop", _StrWr.ToString());
            Assert.Contains("BPExtract", _StrWr.ToString());
        }

        [Fact]
        public void ConnectListsTheServerDays()
        {
            fConnecter();

            fAssertConnecte();
            // After connecting, the range covers the whole period, from the first day to the last.
            Assert.Equal(0, _CBStartDate.SelectedIndex);
            Assert.Equal(2, _CBStopDate.SelectedIndex);
            Assert.True(_PBExtract.Enabled);
        }

        [Fact]
        public void StartAfterStopMovesTheStop()
        {
            fConnecter();
            _CBStopDate.SelectedIndex = 1;

            // Moving start past stop pushes stop forward to it; moving start back leaves stop
            // where it is.
            _CBStartDate.SelectedIndex = 2;
            Assert.Equal(2, _CBStopDate.SelectedIndex);
            _CBStartDate.SelectedIndex = 0;
            Assert.Equal(2, _CBStopDate.SelectedIndex);
        }

        [Fact]
        public void ExtractWritesTheChosenDays()
        {
            string folder = fConnecter();
            _CBStartDate.SelectedIndex = 1;

            InvokeOnClick(_PBExtract, EventArgs.Empty);

            // Start 02/12 and stop 03/12 give a file named start_stop under Extract, with the
            // lines of both days in day order.
            Assert.Equal(new string[] { "jour2;a", "jour2;b", "jour3;a", "jour3;b" }, File.ReadAllLines(Path.Combine(folder, "Extract", "20261202_20261203.csv")));
            Assert.Equal(Color.Green, _PAEtatServer.BackColor);
            Assert.True(_PBExtract.Enabled);
        }

        [Fact]
        public void ClickOnTheLampReconnects()
        {
            // Nothing is published at this URL yet, so loading fails.
            string folder = fConnecter(false);
            fAssertEchec();
            Assert.Empty(_CBStartDate.Items);

            fServir(folder);
            // Clicking the lamp retries the connection, which now finds the server published at
            // 392.
            InvokeOnClick(_PAEtatServer, EventArgs.Empty);

            fAssertConnecte();
        }

        [Fact]
        public void ExtractWithTheServerKoWritesNothing()
        {
            string folder = fConnecter();
            // Without the folder the server reports state 0.
            Directory.Delete(folder, true);

            InvokeOnClick(_PBExtract, EventArgs.Empty);

            // ExtractPeriod would recreate the folder through CreateDirectory, so its absence
            // shows the click never asked for an extract.
            Assert.False(Directory.Exists(folder));
            fAssertEchec();
            Assert.False(_PBExtract.Enabled);
        }
    }
}
