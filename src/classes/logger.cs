/*
 * Keeps a text log in the shared data folder with the newest entries first, and a single lock
 * serialises callers so their rewrites do not interleave. Before each write it checks the file's
 * age, and once the file is more than seven days old it rotates it into one backup file. Each call
 * rereads the whole file and rewrites it with the new line prepended.
 */
using System;
using System.Globalization;
using System.IO;

namespace bririZa.classes {
    public static class logger {
        private static readonly object _syncObject = new object();
        /// <summary>
        /// These paths are resolved when the class is first used; GetAppDataPath has already filled
        /// its cache before it can log, so resolving them does not loop back.
        /// </summary>
        private static string log_path = fonctions.GetAppDataPath() + "\\log_copyPaste.txt";
        private static string log_path_old = fonctions.GetAppDataPath() + "\\log_copyPaste_old.txt";

        public static void Log(string toLog, string code="") {
            lock(_syncObject) {
                bool isDateOk = false;
                try {
                    // Si le log n'est pas purgé depuis plus de 7 jours
                    if(File.Exists(log_path)) {
                        DateTime nowDate = DateTime.Today;
                        DateTime creation = File.GetCreationTime(log_path);

                        // Age is measured from the creation time to midnight today. Rotation
                        // happens only when no backup exists or the backup was not written today,
                        // so it occurs at most once a day.
                        if((nowDate - creation).TotalDays > 7) {
                            if(File.Exists(log_path_old)) {
                                if(File.GetLastWriteTime(log_path_old).Date != DateTime.Today.Date) {
                                    File.Delete(log_path_old);
                                    isDateOk = true;
                                }
                            }
                            else {
                                isDateOk = true;
                            }
                        }

                        if(isDateOk) {
                            // The closing marker is appended without a newline just before the
                            // rename. Move fails if the target exists, which the deletion or
                            // absence checked above rules out.
                            File.AppendAllText(log_path, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "; - Fin du fichier de log");
                            File.Move(log_path, log_path_old);
                        }
                    }

                    string msg = "";
                    if(!File.Exists(log_path)) {
                        string txt = "Creation du fichier de log : " + Environment.NewLine;
                        File.WriteAllText(log_path, txt);
                    }
                    if(code=="") { 
                        msg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + ";" + toLog + Environment.NewLine;
                    }
                    else {
                        if (code == "NODATETIME")
                        { 
                            msg = toLog + Environment.NewLine;
                        }
                        else {
                            msg = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "; - " + toLog + Environment.NewLine;
                        }
                    }
                    // Prepending means reading and rewriting the entire file, so the newest line
                    // sits at the top and the creation header ends up at the bottom.
                    string txtLog = File.ReadAllText(log_path);
                    File.WriteAllText(log_path, msg + txtLog);
                }
                catch(Exception ex) {
                    // Failures are written only to the debug output and are never raised to the
                    // caller.
                    System.Diagnostics.Debug.WriteLine("Erreur Log => " + ex.Message);
                }
            }
        }
    }
}
