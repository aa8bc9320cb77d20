using AccessControlLibrary.Depricated;
using Xunit;

namespace Concierge.Tests.AccessControlLibrary
{
    /// <summary>
    /// Note: the reader's frame parsing cannot run here. Mono's SerialPort.Open sets the RTS line
    /// by ioctl, which a pseudo-terminal (socat's or posix_openpt's) refuses with "Inappropriate
    /// ioctl for device", so no port can be opened to feed it 02 ... 03 frames.
    /// </summary>
    public class CardReaderTests
    {
        [Fact]
        public void InitialiseReader_GivesFalseForAPortThatCannotOpen()
        {
            CardReader reader = new CardReader();

            Assert.False(reader.InitialiseReader("/dev/ttyCardReaderMissing", 9600));
        }
    }
}
