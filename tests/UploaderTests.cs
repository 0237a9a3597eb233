using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using DLL_Barcode;
using DLL_Connection;
using DLL_Error_Log;
using Xunit;

namespace DLL_SFApi.Tests
{
    /// <summary>
    /// The jobs as a host program runs them, on the tcma database (table sf_trace_test, made anew like
    /// sf_trace for each test) and the loopback stand-in of stubs/SfServer.
    /// </summary>
    public class UploaderTests
    {
        private const string Table = "sf_trace_test";
        private const string StandIn = "http://127.0.0.1:5181/";
        /// <summary>
        /// A loopback port where nothing listens, so any request sent there fails to connect.
        /// </summary>
        private const string Closed = "http://127.0.0.1:1/";

        static UploaderTests()
        {
            SfStandIn.Start(StandIn, new Dictionary<string, string> { { "test-app", "test-key" } });
            // A file of its own, so the check for a WebException reads only this run's log
            // entries.
            clsErrorLog.LogFile = Path.GetTempFileName();
        }

        public UploaderTests()
        {
            // LIKE sf_trace INCLUDING ALL copies the real table's columns, defaults and
            // constraints. bExNonQuery returns false instead of throwing, so Assert.True is what
            // stops the tests when the setup SQL fails.
            Assert.True(new clsDB().bExNonQuery(string.Format("drop table if exists {0}; create table {0} (like sf_trace including all)", Table), false, "", "tcma"));
            SfStandIn.Requests.Clear();
            SfStandIn.Traces.Clear();
        }

        private static PresFingerUploader Uploader(string pres, string appkey)
        {
            PresFingerUploader uploader = new PresFingerUploader(new PrescriptionMajor(pres, "clinic-7", new[] { "06901234", "06905678" }, new DateTime(2026, 12, 1, 9, 30, 5)));
            uploader.TableName = Table;
            uploader.ApiUrl = StandIn + "hostpital/addPrescriptionHash";
            uploader.PpnnBaseAddr = StandIn;
            uploader.Appid = "test-app";
            uploader.Appkey = appkey;
            uploader.EnterpriseCode = "ENT-1";
            return uploader;
        }

        /// <summary>
        /// These tests use GetAllTraceUnsync as a filter on status below upperStatus: Rows(3) lists
        /// a row with status 2, and Rows(1) leaves out a row once its status is set to 1.
        /// </summary>
        private static DataRow[] Rows(int upperStatus)
        {
            return PresFingerUploader.GetAllTraceUnsync(upperStatus, Table).Select();
        }

        [Fact]
        public void Fingerprint_IsStableAndFollowsEachGtin()
        {
            DateTime time = new DateTime(2026, 12, 1, 9, 30, 5);
            string first = new PresFingerGenerator(new PrescriptionMajor("RX-1", "clinic-7", new[] { "111", "222" }, time)).GenFingerprint();
            Assert.Equal(first, new PresFingerGenerator(new PrescriptionMajor("RX-1", "clinic-7", new[] { "111", "222" }, time)).GenFingerprint());
            // Changing a single gtin must change the fingerprint.
            Assert.NotEqual(first, new PresFingerGenerator(new PrescriptionMajor("RX-1", "clinic-7", new[] { "111", "223" }, time)).GenFingerprint());
        }

        [Fact]
        public void AcceptedUpload_ReachesMomOnce()
        {
            PresFingerUploader uploader = Uploader("RX-100", "test-key");
            uploader.Upload();

            DataRow row = Rows(3).Single();
            Assert.Equal(2, Convert.ToInt32(row["status"]));
            Assert.Equal(uploader.Fingerprint, row["data_hash"]);
            Assert.Contains("appid=test-app", SfStandIn.Requests[0]);
            NameValueCollection trace = SfStandIn.Traces.Single();
            Assert.Equal(uploader.Fingerprint, trace["data_hash"]);
            Assert.Equal("clinic-7", trace["clinic_id"]);
            // The gtins reach MOM as one JSON array string.
            Assert.Equal("[\"06901234\",\"06905678\"]", trace["gtins"]);

            uploader.Upload();
            // The second call adds no request, so the count stays at the two from the first call:
            // one to the platform and one to MOM.
            Assert.Equal(2, SfStandIn.Requests.Count);
        }

        [Fact]
        public void RefusedUpload_IsSavedAndListedForLater()
        {
            PresFingerUploader uploader = Uploader("RX-200", "wrong-key");
            uploader.Upload();

            DataRow row = Rows(3).Single();
            Assert.Equal(0, Convert.ToInt32(row["status"]));
            Assert.Equal("wrong hash", uploader.UploadError);
            Assert.Empty(SfStandIn.Traces);
            Tuple<string, string> unuploaded = uploader.GetAllUnupload().Single();
            Assert.Equal(row["post_json"], unuploaded.Item1);
            Assert.Equal(row["hash"], unuploaded.Item2);
        }

        [Fact]
        public void SavedRow_IsPostedAgainFromTheList()
        {
            PresFingerUploader uploader = Uploader("RX-250", "test-key");
            uploader.Appid = "other-app";
            uploader.Upload();
            uploader.Appid = "test-app";
            foreach (Tuple<string, string> unuploaded in uploader.GetAllUnupload())
            {
                uploader.Upload(unuploaded.Item1, unuploaded.Item2);
            }

            Assert.Equal(2, Convert.ToInt32(Rows(3).Single()["status"]));
            Assert.Equal(uploader.Fingerprint, SfStandIn.Traces.Single()["data_hash"]);
        }

        [Fact]
        public void UnreachableServers_AreLoggedAndLeaveTheStatus()
        {
            PresFingerUploader uploader = Uploader("RX-300", "test-key");
            uploader.ApiUrl = Closed + "hostpital/addPrescriptionHash";
            uploader.Upload();
            // When the platform can't be reached, no row is saved at all.
            Assert.Empty(Rows(3));
            Assert.Contains("WebException", File.ReadAllText(clsErrorLog.LogFile));

            uploader.ApiUrl = StandIn + "hostpital/addPrescriptionHash";
            uploader.PpnnBaseAddr = Closed;
            uploader.Upload();
            // When the platform accepts but MOM can't be reached, the row stops at status 1.
            Assert.Equal(1, Convert.ToInt32(Rows(3).Single()["status"]));
        }

        [Fact]
        public void StoredRow_RebuildsItsPrescription()
        {
            // The quotes in the number check that the value survives being stored and read back.
            PresFingerUploader uploader = Uploader("RX-'400'", "wrong-key");
            uploader.Upload();

            DataRow row = Rows(1).Single();
            PrescriptionMajor pres = PresFingerUploader.ParseDataItem(row);
            Assert.Equal("RX-'400'", pres.Pres);
            // Rebuilding the prescription from the row must give back the same fingerprint that
            // was stored.
            Assert.Equal(row["data_hash"], new PresFingerGenerator(pres).GenFingerprint());

            uploader.UpdateStatusInDB(1, row["hash"].ToString());
            Assert.Empty(Rows(1));
            // A failed query yields a null table rather than throwing.
            Assert.Null(PresFingerUploader.GetAllTraceUnsync(1, "no_such_table"));
        }
    }
}
