using System;
using System.Globalization;
using Newtonsoft.Json;

namespace DLL_Barcode
{
    /// <summary>
    /// One prescription: number, clinic, the gtins dispensed and when. ToString() is the JSON that
    /// PresFingerGenerator fingerprints.
    /// </summary>
    public class PrescriptionMajor
    {
        public PrescriptionMajor(string pres, string clinic, string[] gtins, DateTime eventTime)
        {
            this.Pres = pres;
            this.Clinic = clinic;
            this.Gtins = gtins;
            // Kept to the second, in a form that Convert.ToDateTime reads back.
            this.EventTime = eventTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public string Pres { get; private set; }
        public string Clinic { get; private set; }
        public string[] Gtins { get; private set; }
        public string EventTime { get; private set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
