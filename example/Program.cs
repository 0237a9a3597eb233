using System;
using System.Data;
using System.Linq;
using DLL_Barcode;
using DLL_SFApi;

// The host program's part: dotnet run --project example -- PRESCRIPTION_NO CLINIC GTIN [GTIN ...]
// Settings come from SF_API_URL, SF_MOM_URL, SF_APPID, SF_APPKEY and SF_ENTERPRISE.
PresFingerUploader uploader = new PresFingerUploader(new PrescriptionMajor(args[0], args[1], args.Skip(2).ToArray(), DateTime.Now));
uploader.ApiUrl = Environment.GetEnvironmentVariable("SF_API_URL");
uploader.PpnnBaseAddr = Environment.GetEnvironmentVariable("SF_MOM_URL");
uploader.Appid = Environment.GetEnvironmentVariable("SF_APPID");
uploader.Appkey = Environment.GetEnvironmentVariable("SF_APPKEY");
uploader.EnterpriseCode = Environment.GetEnvironmentVariable("SF_ENTERPRISE");
uploader.Upload();

Console.WriteLine("fingerprint: " + uploader.Fingerprint);
Console.WriteLine("upload error: " + uploader.UploadError);
foreach (DataRow row in PresFingerUploader.GetAllTraceUnsync(3).Rows)
{
    Console.WriteLine("row {0}: status={1} data_hash={2} gtins={3}", row["id"], row["status"], row["data_hash"], row["gtins"]);
}
