/*
 * Reads the subscriber's IMSI once at construction, preferring a text file in the app's isolated
 * storage over the SIM, and splits it into MCC, MNC and MSIN on demand. The parts are fixed
 * slices: with a 15-digit IMSI, MCC is characters 0–2, MNC is 3–4 and MSIN is the last ten. On an
 * IMSI shorter than five characters MNC throws, and an empty IMSI makes MCC throw as well.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.MobilePartner.Utilities.HybridUtility;

namespace TopApps.Data
{
    /// <summary>
    /// Retrieves info from the SIM Card.
    /// </summary>
    public class IMSIInfo
    {
        private const string backdoorFileName = "IMSI.txt";
        private const string defaultImsi = "262011234567890";

        /// <summary>
        /// Both helpers swallow their own errors and return an empty string. The SIM is therefore
        /// read only when the file is missing, empty or unreadable, and IMSI stays empty if both
        /// sources fail.
        /// </summary>
        public IMSIInfo()
        {
            IMSI = "";

            try
            {
                IMSI = GetIMSIFromFile();
                if (IMSI.Length == 0)
                {
                    IMSI = GetIMSIFromSIM();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the file's whole trimmed content, or an empty string if the file is absent or
        /// any storage or read error occurs.
        /// </summary>
        private string GetIMSIFromFile()
        {
            string imsi = "";

            try
            {
                var store = IsolatedStorageFile.GetUserStoreForApplication();
                if (store.FileExists(backdoorFileName))
                {
                    IsolatedStorageFileStream file = store.OpenFile(backdoorFileName, FileMode.Open);
                    StreamReader reader = new StreamReader(file);

                    // Trimmed, so a line break at the end of the file is not part of IMSI.
                    imsi = reader.ReadToEnd().Trim();

                    reader.Dispose();
                    file.Dispose();
                }

                store.Dispose();
            }
            catch (Exception)
            {
                // Continue
            }

            return imsi;
        }

        /// <summary>
        /// Any exception from the SIM access is swallowed and yields an empty string.
        /// </summary>
        private string GetIMSIFromSIM()
        {
            string imsi = "";

            try
            {
                SIMFacade moSimFacade = new SIMFacade();
                imsi = moSimFacade.GetIMSI();
            }
            catch (Exception)
            {
            }

            return imsi;
        }

        /// <summary>
        /// The full IMSI.
        /// </summary>
        public string IMSI { get; private set; }

        /// <summary>
        /// The 3 digits MCC.
        /// </summary>
        public string MCC { get { return IMSI.Substring(0, 3); } }

        /// <summary>
        /// The 2 digits MNC.
        /// </summary>
        public string MNC { get { return IMSI.Substring(3, 2); } }

        /// <summary>
        /// The rest.
        /// </summary>
        public string MSIN { get { return IMSI.Substring(5); } }
    }
}
