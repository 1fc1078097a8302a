// Stand-in for the Jalberex traceability server ServerTraca, which can't be had here: it serves, by .NET
// Remoting, a folder of traceability records, one text file a day named yyyyMMdd.csv.
// Start: ServerTraca.exe <port> <folder>; URL: tcp://localhost:<port>/ServerTraca
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

namespace Jalberex.ServerTraca
{
    public interface IServerTraca
    {
        int EtatServer();
        DateTime[] Period();
        void ExtractPeriod(DateTime startDate, DateTime stopDate);
    }

    public class ServerTracaFolder : MarshalByRefObject, IServerTraca
    {
        protected string _Folder;
        protected bool _ExtractEnCours;

        public ServerTracaFolder(string Folder)
        {
            _Folder = Folder;
        }

        public static void Main(string[] args)
        {
            ChannelServices.RegisterChannel(new TcpChannel(int.Parse(args[0])), false);
            RemotingServices.Marshal(new ServerTracaFolder(args[1]), "ServerTraca");
            Console.WriteLine("tcp://localhost:" + args[0] + "/ServerTraca");
            Thread.Sleep(Timeout.Infinite);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// 0 : folder missing, 2 : extract being written, 1 : OK
        /// </summary>
        public int EtatServer()
        {
            if (!Directory.Exists(_Folder))
                return 0;
            return _ExtractEnCours ? 2 : 1;
        }

        /// <summary>
        /// Days of the day files, ascending
        /// </summary>
        public DateTime[] Period()
        {
            List<DateTime> days = new List<DateTime>();
            foreach (string file in Directory.GetFiles(_Folder, "*.csv"))
            {
                DateTime day;
                if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
                    days.Add(day);
            }
            days.Sort();
            return days.ToArray();
        }

        /// <summary>
        /// Writes the lines of the days from startDate to stopDate into Extract/startDate_stopDate.csv
        /// </summary>
        public void ExtractPeriod(DateTime startDate, DateTime stopDate)
        {
            _ExtractEnCours = true;
            try
            {
                List<string> lines = new List<string>();
                foreach (DateTime day in Period())
                {
                    if (day >= startDate.Date && day <= stopDate.Date)
                        lines.AddRange(File.ReadAllLines(Path.Combine(_Folder, day.ToString("yyyyMMdd") + ".csv")));
                }
                string dossier = Directory.CreateDirectory(Path.Combine(_Folder, "Extract")).FullName;
                string fichier = Path.Combine(dossier, startDate.ToString("yyyyMMdd") + "_" + stopDate.ToString("yyyyMMdd") + ".csv");
                File.WriteAllLines(fichier, lines);
                Console.WriteLine(fichier);
            }
            finally
            {
                _ExtractEnCours = false;
            }
        }
    }
}
