/*
 * Sends a prescription's fingerprint to a remote platform and, once the platform accepts it, to a
 * second service, recording each step in a local trace table. The constructor derives the
 * fingerprint and a keyed SHA-1 hash. Upload looks that hash up, posts the JSON body with the hash
 * as a header, inserts or updates the row, and then calls UploadMom. Status values climb from
 * Saved (0) to ToPlatform (1) to ToMom (2), and Upload posts to the platform only hashes that have
 * no row or a Saved row. Static helpers read pending rows back so a caller can rebuild
 * prescriptions and retry them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DLL_Barcode;
using System.Net;
using System.Collections.Specialized;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Data;

namespace DLL_SFApi
{
    public class PresFingerUploader
    {
        private PrescriptionMajor prescriptionMajor;
        
        private string fingerprint;
        private string apiUrl="https://datastream.sit.sf-express.com:45102/hostpital/addPrescriptionHash";
        private string appid="YOUR_APP_ID";
        private string appkey = "YOUR_APP_KEY";

        private string enterpriseCode="YOUR_ENTERPRISE_CODE";
        private string hash;
        private string eventTime;
        private string uploadError;

        /// <summary>
        /// Shared client for platform posts; Upload resets its appid and hash headers on each call.
        /// </summary>
        private WebClient wc;

        private string ppnnBaseAddr = "http://203.0.113.10:6000";
        DLL_Error_Log.clsErrorLog logger = new DLL_Error_Log.clsErrorLog();

        /// <summary>
        /// Set by CheckHashInDB and read by Upload and SaveUploadData later in the same call, so it
        /// reflects the last hash looked up.
        /// </summary>
        TraceSyncStatus syncStatus = TraceSyncStatus.None;
        DLL_Connection.clsDB dbSave=new DLL_Connection.clsDB();
        private string tableName = "sf_trace";
        /// <summary>
        /// JSON array of the prescription's GTINs, filled by SaveUploadData; UploadMom() sends null
        /// here unless an upload has already reached that step.
        /// </summary>
        private string gtins;

        public PresFingerUploader(PrescriptionMajor prescriptionMajor)
        {
            this.prescriptionMajor = prescriptionMajor;
            this.fingerprint=new PresFingerGenerator(prescriptionMajor).GenFingerprint();
            // Computed with the key present at construction.
            this.hash = CalcHash();
            this.eventTime = prescriptionMajor.EventTime;
            wc = new WebClient();
            wc.Headers.Add("appid", appid);
            // Upload replaces both headers with Set before each post.
            wc.Headers.Add("hash", "");
        }
        public void Upload()
        {
            // Recomputed here so that a key changed through Appkey after construction signs this
            // request.
            string hash = this.CalcHash();
            string postData = this.SerializePostJson();
            this.Upload(postData, hash);
        }
        public void Upload(string postData, string hash)
        {
          
            wc.Headers.Set("appid", appid);
            wc.Headers.Set("hash", hash);
            wc.Headers[HttpRequestHeader.ContentType] = "application/json";
           
            // A row for this hash that reached the platform returns early. Unrecorded and Saved
            // hashes are posted.
            CheckHashInDB(hash);
            if (syncStatus != TraceSyncStatus.None && syncStatus != TraceSyncStatus.Saved)
            {
                return;
            }

            try
            {
                Console.WriteLine(postData);
                // UploadString throws on a failed HTTP status or network error; the catch only
                // logs, so no row is written and the status stays as CheckHashInDB found it.
                string response = wc.UploadString(apiUrl, "POST", postData);
                Console.WriteLine("respose={0}", response);

                ResponseData rdata = JsonConvert.DeserializeObject<ResponseData>(response);
                this.uploadError = rdata.errMsg;

                // Example: a reply with isOk false yields status 0, so the row stays eligible and
                // the next Upload of the same hash posts again.
                int status = rdata.isOk? (int)TraceSyncStatus.ToPlatform : (int)TraceSyncStatus.Saved;
                // This must run before UploadMom, since it fills the gtins field that UploadMom()
                // sends.
                SaveUploadData(postData, hash,status);
                // For a newly inserted row this rewrites the same status; for an existing Saved
                // row it is the step that records the new result.
                UpdateStatusInDB(status, hash);
                //post to  mom
                if (rdata.isOk)
                {
                    UploadMom();
                }
            }
            catch (Exception e)
            {

                logger.errLog(e, "");
            }

        }
        public void UploadMom()
        {
            UploadMom(fingerprint, gtins, prescriptionMajor.Clinic);
        }
        /// <summary>
        /// Posts form fields data_hash, clinic_id and gtins to PpnnBaseAddr, then sets this
        /// prescription's row, signed with the current key, to ToMom (2). Failures are only logged
        /// and leave the status as it was.
        /// </summary>
        public void UploadMom(string data_hash,string gts,string clinic_id)
        {
            // A separate client, so the appid and hash headers on the shared one are not sent with
            // this form-encoded post.
            WebClient wc = new WebClient();
            wc.BaseAddress = ppnnBaseAddr;
            NameValueCollection nvc = new NameValueCollection();
            nvc.Add("data_hash", data_hash);
            nvc.Add("clinic_id", clinic_id);
            nvc.Add("gtins", gts);  
            try
            {
                wc.UploadValues("/api/v1/product/traces", "POST", nvc);
                // The row is matched by the current keyed hash rather than by data_hash, so it
                // finds the row Upload wrote only while appkey is unchanged.
                UpdateStatusInDB((int)TraceSyncStatus.ToMom, CalcHash());
            }
            catch (Exception e)
            {
                logger.errLog(e, "");
            }
            
        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a quoted SQL literal, e.g. it's
        /// becomes it''s; null passes through, and string.Format then writes it as empty.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private void SaveUploadData(string postData,string hash,int status)
        {
            // Set before the early return so UploadMom has the GTINs even when no row is inserted.
            gtins=JsonConvert.SerializeObject(prescriptionMajor.Gtins);
            // A Saved row for this hash is kept; Upload sets its status after this.
            if (syncStatus == TraceSyncStatus.Saved) return;
            string sql = string.Format("insert into {0}(post_json,data_hash,hash,gtins,status) values(",this.tableName);
            // The hash column written here is the key that CheckHashInDB and UpdateStatusInDB look
            // up later.
            sql += string.Format("'{0}','{1}','{2}','{3}','{4}'",SqlText(postData), SqlText(fingerprint), SqlText(hash), SqlText(gtins),status);
            sql += ")";

            dbSave.bExNonQuery(sql, false, "","tcma");
        }
        private void CheckHashInDB(string hash)
        {
            // When a hash has several rows, only the first row's status is used.
            DLL_Connection.clsDB db = new DLL_Connection.clsDB(string.Format("select id,status from {0} where hash='{1}'",this.tableName, SqlText(hash)));
            DataTable dt=db.DataTable;
            if(dt!=null&&dt.Rows.Count>0){
                int st=Convert.ToInt32(dt.Rows[0]["status"]);
                this.syncStatus=(TraceSyncStatus)st;
            }
            else
            {
                this.syncStatus = TraceSyncStatus.None ;
            }
        }
        public static DataTable GetAllTraceUnsync(int upperStatus,string table="sf_trace")
        {
            // Example: upperStatus 2 returns Saved (0) and ToPlatform (1) rows and leaves out
            // ToMom (2) rows.
            DLL_Connection.clsDB db = new DLL_Connection.clsDB(string.Format("select * from {0} where status<{1}", table, upperStatus));

             return db.DataTable;
        }
        public static PrescriptionMajor ParseDataItem(DataRow dr)
        {
            
            // The stored data_hash column is not read; a new PresFingerUploader built from the
            // result recomputes the fingerprint.
            PostBody postb = JsonConvert.DeserializeObject<PostBody>(dr["post_json"].ToString());
            List<string> lsGtins = JsonConvert.DeserializeObject<List<string>>(dr["gtins"].ToString());
            // Convert.ToDateTime parses with the current culture, so the stored eventTime must be
            // in a form that culture reads.
            return new PrescriptionMajor(postb.prescriptionNo, postb.hostpitalID, lsGtins.ToArray(), Convert.ToDateTime(postb.eventTime));
        }
        public void UpdateStatusInDB(int status,string hash)
        {
            // Every row with this hash takes the new status; when no row matches, nothing changes.
            string sql = string.Format("update {0} set status='{1}' where hash='{2}'",tableName, status, SqlText(hash));
            dbSave.bExNonQuery(sql, false,"","tcma");
        }
        public List<Tuple<string, string>> GetAllUnupload()
        {
            // Anything but ToPlatform (1) is returned, so both Saved and ToMom rows come back as
            // (post_json, hash) pairs in the argument order of Upload(string, string).
            DLL_Connection.clsDB db = new DLL_Connection.clsDB(string.Format("select * from {0} where status<>1",this.tableName));
            DataTable dt = db.DataTable;
            List<Tuple<string, string>> data = new List<Tuple<string, string>>();
            foreach (DataRow dr in dt.Rows)
            {
                data.Add(new Tuple<string, string>(dr["post_json"].ToString(), dr["hash"].ToString()));
            }
            return data;
        }

        private string SerializePostJson()
        {
           
            PostBody postb = new PostBody();
            postb.enterpriseCode = this.enterpriseCode;
            postb.prescriptionNo = prescriptionMajor.Pres;
            postb.eventTime = this.prescriptionMajor.EventTime;
            postb.hostpitalID = this.prescriptionMajor.Clinic;
            // The body carries the plain fingerprint; the keyed hash travels only in the header.
            postb.dataHash = this.fingerprint;
            return JsonConvert.SerializeObject(postb);
        }

        private string CalcHash()
        {
            // SHA-1 yields 20 bytes; BitConverter writes them as 59 characters of uppercase hex
            // pairs joined by dashes, and removing the dashes leaves 40.
            String stringToEncrypto = appkey + "," + fingerprint;
            using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
            {
                byte[] strRes = Encoding.UTF8.GetBytes(stringToEncrypto);
                byte[] hashRes = sha1.ComputeHash(strRes);
                stringToEncrypto = BitConverter.ToString(hashRes).Replace("-", "");
            }
            Console.WriteLine(stringToEncrypto);
            return stringToEncrypto;
        }

        public string ApiUrl
        {
            get { return apiUrl; }
            set { apiUrl = value; }
        }

        public string ApiUrl1
        {
            get { return apiUrl; }
            set { apiUrl = value; }
        }

        /// <summary>
        /// Sent as the appid header with each upload.
        /// </summary>
        public string Appid
        {
            get { return appid; }
            set { appid = value; }
        }

        /// <summary>
        /// A change here affects hashes computed afterward but not the fingerprint.
        /// </summary>
        public string Appkey
        {
            get { return appkey; }
            set { appkey = value; }
        }
        public string EnterpriseCode
        {
            get { return enterpriseCode; }
            set { enterpriseCode = value; }
        }

        /// <summary>
        /// errMsg from the last parsed reply; it stays unchanged when a post throws or Upload
        /// returns early.
        /// </summary>
        public string UploadError
        {
            get { return uploadError; }
        }

        /// <summary>
        /// Inserted unquoted into each SQL statement of the instance methods; the static
        /// GetAllTraceUnsync takes its own table argument.
        /// </summary>
        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        /// <summary>
        /// Fixed at construction from the prescription's string form.
        /// </summary>
        public string Fingerprint
        {
            get
            {
                return fingerprint;
            }
        }

        /// <summary>
        /// Base address for UploadMom, which appends its own path.
        /// </summary>
        public string PpnnBaseAddr
        {
            get { return ppnnBaseAddr; }
            set { ppnnBaseAddr = value; }
        }
    }
    /// <summary>
    /// Newtonsoft writes these property names as the JSON keys, exactly as spelled.
    /// </summary>
    public class PostBody
    {
        public string enterpriseCode { get; set; }
        public string prescriptionNo { get; set; }
        public string eventTime { get; set; }
        public string hostpitalID { get; set; }
        public string dataHash { get; set; }
    }
}
