using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace BelneVel.WopCore.SmartHmi.HelperClass
{
    /// <summary>
    /// Klasse überwacht die Verzeichnisse.
    /// </summary>
    public class DriveWatcher
    {
        /// <summary>
        /// Drives seen on the previous pass; a drive that is present now but missing here counts as
        /// new.
        /// </summary>
        private DriveInfo[] lastDrives;
        private Thread watchThread;
        private bool firstPass = true;
        private int watchPeriodMs = 1000;

        public DriveWatcher()
        {
        }

        /// <summary>
        /// Drives are matched by their ToString text (the root name), so a drive removed and
        /// reinserted between two passes is not reported.
        /// </summary>
        private void watchChange()
        {
            // bei der ersten überprüfung wird noch nichts gemacht, da noch keine infos da sind.
            if (!firstPass)
            {
                // laden der verzecnisse die jetzt da sind.
                DriveInfo[] drives = DriveInfo.GetDrives();

                // überprüfe welche zugegangen sind.
                foreach (DriveInfo drive in drives)
                {
                    // prüfe ob Element in LastDrives vorhanden ist.
                    if (lastDrives.FirstOrDefault(d => d.ToString() == drive.ToString()) == null)
                    {
                        // neue festplatte hinzugekomen.
                        raiseNewDriveDetected(drive.ToString());
                    }
                }
            }

            // setzte auf normalzustand, nach dem ersten durchgang.
            firstPass = false;
            // überschreibe den letzten zustand.
            lastDrives = DriveInfo.GetDrives();
        }

        public void StartWatch()
        {
            // A second call while a thread exists does nothing; only after Stop has cleared the
            // field can a new thread start.
            if (watchThread == null)
            {
                // erstelle neuen thread
                watchThread = new Thread(new ThreadStart(() =>
                {
                    // The first pass only records the current drives, so drives already present at
                    // start are never reported as new.
                    firstPass = true;
                    // in der aktuellen umgebung wird der thread nicht beendet.
                    // aus diesem grund wurde eine endlosschleife verwendet.
                    while (true)
                    {
                        try
                        {
                            watchChange();
                            // With the default of 1000 ms, a newly inserted drive is reported
                            // within about one second.
                            Thread.Sleep(watchPeriodMs);
                        }
                        catch (ThreadAbortException)
                        {
                            // der thread wolle beendet werden.
                            return;
                        }
                        catch (Exception ex)
                        {
                            // alle anderen exceptions, diese müssen beim debuggen auftreten.
                            throw ex;
                        }
                    }
                }));
                // beim beenden der programm soll dieser thread automatisch beendet werden.
                watchThread.IsBackground = true;
                watchThread.Start();
            }
        }

        /// <summary>
        /// stop aller aktivitäten im bezug zum festplattenzugriff.
        /// D.h. es hindert die Festplatte am rauswerfen.
        /// </summary>
        public void Stop()
        {
            // Abort raises ThreadAbortException inside the loop, which ends the thread through the
            // return in its catch.
            try
            {
                // stop thread wenn existiert
                if (watchThread != null)
                {
                    watchThread.Abort();
                }
            }
            catch (Exception) { }
            finally
            {
                // thread löschen
                watchThread = null;
            }
        }

        /// <summary>
        /// Event wird getriggert wenn auf dem System ein neuer Datentraeger eingesteckt wird.
        /// </summary>
        public event Action<string> NewDriveDetected;

        /// <summary>
        /// Triggert das Event <seealso cref="NewDriveDetected"/>.
        /// </summary>
        /// <param name="rootDirectory">Root Directory des neu eingesteckten Datenträger.</param>
        private void raiseNewDriveDetected(string rootDirectory)
        {
            // Copying the event first keeps a handler removed between the check and the call from
            // causing a null invoke.
            var action = NewDriveDetected;

            if (action != null)
            {
                // Invoke blocks the watch thread until the handler has finished on the UI thread,
                // so a slow handler delays the next pass.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // in das Thread von der Applikation senden.
                    action(rootDirectory);
                });
            }
        }
    }
}
