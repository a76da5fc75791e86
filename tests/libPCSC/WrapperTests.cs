/*
 * Runs pcscWrapperLocal against the running PC/SC service with no card in the reader named in the
 * asserts, and runs the microSD wrappers with no SD card. It checks context handling, reader
 * listing, the empty-reader answers of ReaderEmpty, ReaderValidCard and Connect, and the error for
 * an unknown reader. Each class also checks that ending the context, or DeInit for the microSD
 * wrapper, makes a blocked watchReaders return null.
 */
using libPCSC;
using libPCSC.pcscWrapper;
using Xunit;

namespace Tests.libPCSC
{
    /// <summary>
    /// Runs against the pcscd that tests/run starts, with Debian's vpcd driver.
    /// </summary>
    public class pcscWrapperLocalTests
    {
        [Fact]
        public void ListsTheVirtualReadersAndSeesNoCard()
        {
            pcscWrapperLocal wrapper = new pcscWrapperLocal();
            nuint ctx = wrapper.EstablishContext();
            // A failed EstablishContext would return SCARD_INVALID_HANDLE.
            Assert.NotEqual<nuint>(Globals.SCARD_INVALID_HANDLE, ctx);
            try
            {
                Assert.Equal<nuint>(Result.Ok, wrapper.IsValidContext(ctx, 0));
                Assert.Contains("Virtual PCD 00 01", wrapper.ListReaders(ctx));
                Assert.True(wrapper.ReaderExists(ctx, "Virtual PCD 00 01"));
                Assert.True(wrapper.ReaderEmpty(ctx, "Virtual PCD 00 01"));
                Assert.False(wrapper.ReaderValidCard(ctx, "Virtual PCD 00 01"));
                Assert.False(wrapper.ReaderExists(ctx, "No Such Reader"));
                // For an unknown name ReaderExists gives false, but ReaderEmpty throws
                // pcscException.
                Assert.Throws<pcscException>(() => wrapper.ReaderEmpty(ctx, "No Such Reader"));
                // This Connect overload returns the error code, here SCARD_E_NO_SMARTCARD for the
                // empty reader.
                Assert.Equal<nuint>(WinErrors.SCARD_E_NO_SMARTCARD, wrapper.Connect(ctx, "Virtual PCD 00 01"));
            }
            finally
            {
                wrapper.ReleaseContext(ctx);
            }
        }

        [Fact]
        public void ReleasingTheContextEndsAWatch()
        {
            pcscWrapperLocal wrapper = new pcscWrapperLocal();
            nuint ctx = wrapper.EstablishContext();
            // result starts as an empty array, so a null at the end can only come from
            // watchReaders itself.
            readerChange[] result = new readerChange[0];
            System.Threading.Thread watcher = new System.Threading.Thread(() => result = wrapper.watchReaders(ctx));
            watcher.Start();
            System.Threading.Thread.Sleep(500);
            // The context is released from this thread while the watch blocks. The watch must then
            // return null within five seconds instead of a change list.
            wrapper.ReleaseContext(ctx);
            Assert.True(watcher.Join(5000));
            Assert.Null(result);
        }
    }

    public class microSdWrapperTests
    {
        [Fact]
        public void ListsItsReaderAsEmptyWithoutAnSDCard()
        {
            pcscWrapperuSDv3 v3 = new pcscWrapperuSDv3();
            // Without an SD card, Init leaves bCardV3Present false.
            v3.Init(new microSdConfiguration("V3"));
            Assert.False(v3.bCardV3Present);
            nuint ctx = v3.EstablishContext();
            // The reader list holds the one fixed name even with no card present.
            Assert.Equal(new[] { "microSD TCOS V3" }, v3.ListReaders(ctx));
            Assert.True(v3.ReaderEmpty(ctx, "microSD TCOS V3"));
            Assert.Equal<nuint>(WinErrors.SCARD_E_NO_SMARTCARD, v3.Connect(ctx, "microSD TCOS V3"));
            // With no card connected, Transmit gives null.
            Assert.Null(v3.Transmit(2, new byte[] { 0x00, 0xA4, 0x00, 0x0C }, v3.GetProtocol()));

            pcscWrapperuSD v1 = new pcscWrapperuSD();
            v1.Init(new microSdConfiguration("V1"));
            Assert.False(v1.bCardV1Present);
            Assert.Equal(new[] { "microSD TCOS V1" }, v1.ListReaders(v1.EstablishContext()));
        }

        [Fact]
        public void ReleasingTheContextEndsAWatch()
        {
            pcscWrapperuSDv3 v3 = new pcscWrapperuSDv3();
            // v3 is not Init'ed here, and it is DeInit, not ReleaseContext, that ends this watch.
            nuint ctx = v3.EstablishContext(0);
            readerChange[] result = new readerChange[0];
            System.Threading.Thread watcher = new System.Threading.Thread(() => result = v3.watchReaders(ctx));
            watcher.Start();
            System.Threading.Thread.Sleep(300);
            v3.DeInit();
            Assert.True(watcher.Join(5000));
            Assert.Null(result);
        }
    }
}
