/*
 * Checks round trips of job-service models: WSJobInfo through SerializeTo and DeserializedFrom, a
 * key-value on a TTTask, and WSADImportTaskV2 through EncodeTo and DecodeFrom, with GetSHA serving
 * as a check code over the task's fields.
 */
using System;
using WSJobService.Model;
using WSJobService.Model.ADImport;
using Xunit;

namespace Tests.Libraries
{
    public class JobModelTests
    {
        [Fact]
        public void JobInfoTravelsAsBase64Bson()
        {
            var info = new WSJobInfo { Token = "t1", AccountGuid = Guid.NewGuid(), MainDBConnectionString = "Data Source=x.db", WCXFFilePath = "/tmp/a.wcxf", WCXFRecordCount = 2 };
            // AccountGuid and the record count must survive the string form, and the restored
            // object must still pass IsValidParameters.
            var back = WSJobInfo.DeserializedFrom(info.SerializeTo());
            Assert.Equal(info.AccountGuid, back.AccountGuid);
            Assert.Equal(2, back.WCXFRecordCount);
            Assert.True(back.IsValidParameters());
            // An empty string deserializes to null.
            Assert.Null(WSJobInfo.DeserializedFrom(""));
            // A token alone does not make valid parameters, while the full set above does.
            Assert.False(new WSJobInfo { Token = "t" }.IsValidParameters());
        }

        [Fact]
        public void TaskStoreKeepsAPlainValue()
        {
            var task = new TTTaskStore.Models.TTTask();
            task.SetKeyValue("file", "cards.wcxf");
            Assert.Equal("cards.wcxf", task.GetKeyValue<string>("file"));
        }

        [Fact]
        public void AdTaskCheckCodeSurvivesEncodingAndCatchesChanges()
        {
            var task = new WSADImportTaskV2 { Host = "127.0.0.1", Account = "admin", Port = 389, BaseDN = "dc=example,dc=org" };
            task.sAMAccountNameList.Add("alice");
            task.ExcludedAccounts.Add("bob");
            var checkCode = task.GetSHA();

            var back = WSADImportTaskV2.DecodeFrom(task.EncodeTo());
            Assert.Equal(checkCode, back.GetSHA());
            Assert.Equal("alice", back.sAMAccountNameList[0]);

            // Changing one field after decoding changes GetSHA, so the check code covers Port.
            back.Port = 636;
            Assert.NotEqual(checkCode, back.GetSHA());
            // Decoding null on the base task type gives null.
            Assert.Null(WSADImportTask.DecodeFrom(null));
        }
    }
}
