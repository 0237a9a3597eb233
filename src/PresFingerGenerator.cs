/*
 * Derives a prescription's fingerprint by passing its string form to a JSON root-hash routine; the
 * uploader stores it and sends it as dataHash.
 */
using DLL_Barcode;

namespace DLL_SFApi
{
    public class PresFingerGenerator
    {
        private PrescriptionMajor prescriptionMajor;
        public PresFingerGenerator(PrescriptionMajor prescriptionMajor)
        {
            this.prescriptionMajor = prescriptionMajor;
        }
        public string GenFingerprint()
        {
            return com.sf.bdp.algorithm.GetHashFromJson.getRootHashFromJson(prescriptionMajor.ToString());
        }
    }
}
