/*
 * Zips a list of files into one archive, or unzips an archive into an existing folder, each
 * through a zip helper object. Each call builds its own helper, so no state carries over from one
 * call to the next. ZipFolder reports failure only as false. UnZipToFolder reports a missing
 * folder as false and lets extraction errors reach the caller.
 */
using System;
using System.IO;
using QUATEVIA.API.PP.Commun.Utils;

namespace FICHSUP.Fichiers
{
    public class CFichierZip : CFichier
    {
        public CFichierZip()
        {
        }
        public override void Ouvrir()
        {
        }
        public override void Fermer()
        {
        }
        public override object Lire()
        {
            return null;
        }
        /// <summary>
        /// Every exception raised while adding or writing gives false, including a null path array,
        /// which fails in the foreach. Callers therefore have only the bool as an error signal.
        /// </summary>
        public bool ZipFolder(string[] sFilesPath, string sFileOut)
        {
            try
            {
                QuateviaZipNetLib zip = new QuateviaZipNetLib();
                zip.ZipFileName = sFileOut;
                foreach (string sFichier in sFilesPath)
                    zip.AddFileToZip(sFichier);
                zip.Zip();
                return true;
            }
            catch (System.NullReferenceException exNull)
            {
                new System.NullReferenceException("Un des paramêtres renvoie la valeur nulle", exNull);
                return false;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Dezip the file
        /// </summary>
        /// <param name="sFilePath">File to dezip</param>
        /// <param name="sFolder">folder destination</param>
        /// <returns></returns>
        public bool UnZipToFolder(string sFilePath, string sFolder)
        {
            // A missing destination returns false before the archive is opened. Errors raised by
            // the extraction itself are not caught here and reach the caller.
            if (!Directory.Exists(sFolder))
                return false;
            QuateviaZipNetLib zip = new QuateviaZipNetLib();
            zip.ZipFileName = sFilePath;
            zip.OutputFolder = sFolder;
            zip.Unzip();
            return true;

        }

    }

}
