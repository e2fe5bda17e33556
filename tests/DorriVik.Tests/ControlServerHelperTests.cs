using System.Collections;
using System.IO;
using PrineNor;
using Xunit;

namespace DorriVik.Tests
{
    public class ControlServerHelperTests
    {
        [Fact]
        public void DeviceInitStoresTheReturnedDeviceMark()
        {
            using (LauncherFiles files = new LauncherFiles())
            using (StandInServer server = new StandInServer(files.Www))
            {
                DeviceInfoUtil.SetDeviceMark("device-7");
                // The mark comes back as device_mark and is stored under DeviceMark in config.txt.
                Assert.True(ControlServerHelper.PostDeviceInit());
                Hashtable config = (Hashtable)MiniJSON.JsonDecode(File.ReadAllText(files.Download + "config.txt"));
                Assert.Equal("device-7", config["DeviceMark"]);
                Assert.Contains("/XControl/v2/servlet/DeviceInit?init_type=1", server.Output);
            }
        }

        [Fact]
        public void UnreachableControlServerAnswersFalse()
        {
            using (LauncherFiles files = new LauncherFiles())
            {
                // No StandInServer runs here, so the post fails and config.txt is never created.
                Assert.False(ControlServerHelper.PostDeviceInit());
                Assert.False(File.Exists(files.Download + "config.txt"));
            }
        }
    }
}
