using Xunit;

namespace Aldator.Tests.Jobs
{
    [Collection("Device")]
    public class Jobs1Tests
    {
        private readonly DeviceFixture m_device;

        public Jobs1Tests(DeviceFixture aDevice)
        {
            m_device = aDevice;
            m_device.Phone.Home();
        }

        [Fact]
        public void HomeScreen()
        {
            string screen = m_device.Phone.Send("screen");
            System.IO.File.WriteAllText("/tmp/jobs1-transcript.txt", m_device.Phone.Transcript);
            Assert.True(PhoneSession.IsHome(screen), screen);
        }
    }
}
