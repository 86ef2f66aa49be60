using System;
using System.Collections.Generic;
using AutoBidLauncher;
using AutoBidShared;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>The launcher's control-pipe client against the running service (exe, pipe, cloud stand-in, mosquitto).</summary>
    [Collection("AutoBidService")]
    public class LauncherPipeContractTests
    {
        [Fact]
        public void EveryCommandRoundTripsThroughTheServicePipe()
        {
            using (var rig = new ServiceRig())
            {
                rig.StartCloud();
                rig.StartService();
                var client = new ServiceControlClient();

                ServiceControlResponse status = client.GetStatus();
                Assert.Equal("AuthRequired", status.EffectiveState);
                Assert.False(client.SetValtatoCaPin("1").success);

                ServiceControlResponse login = client.Login(ServiceRig.Phone, ServiceRig.PasswordMd5);
                Assert.True(login.success);
                Assert.Equal("Active", login.EffectiveState);
                Assert.Equal("测试建设有限公司", login.companyName);

                Assert.True(client.SetBrareliaCaPin("111111").brareliaCaConfigured);
                Assert.True(client.SetNorravikCaPin("222222").norravikCaConfigured);
                Assert.True(client.SetValtatoCaPin("333333").valtatoCaConfigured);

                ServiceControlResponse region = client.SaveRegionalCaSettings("BJXEJY", true, "", "", "", "444444", "");
                Assert.True(region.success, region.message);
                Assert.True(region.valtatoEnabled);
                Assert.True(region.valtatoLoginCaConfigured && region.valtatoSigningCaConfigured);
                Assert.True(client.SaveRegionalCaSettings("XSXEJY", true, "555555", "", "", "", "").brareliaEnabled);

                ServiceControlResponse schedule = client.SetTaskSchedule(48, 2, "08:15");
                Assert.True(schedule.success, schedule.message);
                Assert.Equal(48, schedule.submitHours);
                Assert.Equal(2, schedule.clarificationDays);
                Assert.Equal("08:15", schedule.signInTime);

                ServiceControlResponse softLock = client.SaveSoftLock("SC-01", "测试建设有限公司", "20200101000000", "20991231000000");
                Assert.True(softLock.success, softLock.message);
                Assert.True(softLock.softLockConfigured);
                Assert.Equal("SC-01", softLock.softLockCode);
                Assert.Equal("20991231000000", softLock.softLockValidUntil);
                Assert.Equal("valid", softLock.softLockState);

                ServiceRig.Publish("autobid/company/" + ServiceRig.Company + "/task/ready",
                    "{\"task_id\":\"8101\",\"company_code\":\"" + ServiceRig.Company + "\",\"source_type\":\"XSXEJY\",\"end_time\":\"" +
                    DateTime.Now.AddDays(30).ToString("yyyy-MM-dd HH:mm:ss") + "\",\"project_name\":\"萧山测试项目\",\"transaction_code\":\"ZB-8101\"}");
                IList<ProjectQueueItem> projects = null;
                ServiceRig.WaitUntil(() => (projects = client.GetProjects()).Count > 0, 20000, "queued project");
                Assert.Equal("8101", projects[0].TaskId);
                Assert.Equal("萧山测试项目", projects[0].ProjectName);
                Assert.Equal("ZB-8101", projects[0].TransactionCode);

                ServiceControlResponse logout = client.Logout();
                Assert.True(logout.success);
                Assert.Equal("AuthRequired", logout.EffectiveState);
                InvalidOperationException refused = Assert.Throws<InvalidOperationException>(() => client.GetProjects());
                Assert.Equal("请先登录后再读取项目信息。", refused.Message);
            }
        }
    }
}
