/*
 * Uses pcscWrapperLocal over a real PC/SC context while the reader StandIn.Reader holds a card.
 * The first test lists readers, reads the ATR from the reader state, connects, and sends two
 * SELECT commands inside a transaction, then disconnects. The second class runs the blocking
 * watchReaders on a background thread, changes the card in the reader, and checks the single
 * change reported for that reader.
 */
using System.Linq;
using System.Threading;
using libPCSC;
using libPCSC.pcscWrapper;
using Xunit;

namespace Tests.libPCSC
{
    /// <summary>
    /// pcscWrapperLocal with the TCOS 3 stand-in in the first virtual reader.
    /// </summary>
    public class pcscWrapperLocalCardTests : IClassFixture<TCOS3Card>
    {
        /// <summary>
        /// The ATR that the reader state must report while the class fixture is in place.
        /// </summary>
        private static readonly byte[] TCOS3ATR = HelperClass.HexStringToByte("3B9811018000056D0301000062");

        [Fact]
        public void TalksToTheCard()
        {
            pcscWrapperLocal wrapper = new pcscWrapperLocal();
            nuint ctx = wrapper.EstablishContext();
            try
            {
                Assert.Contains(StandIn.Reader, wrapper.ListReaders(ctx));
                Assert.True(wrapper.ReaderValidCard(ctx, StandIn.Reader));
                Assert.False(wrapper.ReaderEmpty(ctx, StandIn.Reader));
                // The result of getReaderState is cast to the 64-bit layout. Only the first cbAtr
                // bytes of rgbAtr are valid, so the rest is cut off before comparing.
                READERSTATE64 state = (READERSTATE64)wrapper.getReaderState(ctx, StandIn.Reader);
                Assert.Equal(TCOS3ATR, state.rgbAtr.Take((int)state.cbAtr).ToArray());

                // Tx allows either T=0 or T=1. Connect writes the protocol it chose back into
                // protocol, and here that must be T=1.
                nuint protocol = (nuint)(uint)Protocols.SCARD_PROTOCOL_Tx;
                nuint card = wrapper.Connect(ctx, StandIn.Reader, (nuint)(uint)SCARD_ShareMode.SCARD_SHARE_SHARED, ref protocol);
                Assert.Equal<nuint>((nuint)(uint)Protocols.SCARD_PROTOCOL_T1, protocol);
                Assert.Equal<nuint>(protocol, wrapper.GetProtocol());
                Assert.Equal<nuint>(Result.Ok, wrapper.BeginTransAction(card));
                // SELECT by name (INS A4, P1 04). The first name exists on the card, and the
                // second gives 6A82, file not found.
                RAPDU found = new RAPDU(wrapper.Transmit(card, new APDU(0x00, 0xA4, 0x04, 0x0C, HelperClass.HexStringToByte("D2760000030102")).COMMAND, protocol));
                RAPDU missing = new RAPDU(wrapper.Transmit(card, new APDU(0x00, 0xA4, 0x04, 0x0C, HelperClass.HexStringToByte("D2760001050002")).COMMAND, protocol));
                Assert.Equal<nuint>(Result.Ok, wrapper.EndTransAction(card, 0));
                Assert.True(found.is9000);
                Assert.Equal(0x6A82, (ushort)missing.StatusWord);
                // This reader offers no terminal features, so the result is null.
                Assert.Null(wrapper.getTerminalFeatures(card));
                Assert.Equal<nuint>(Result.Ok, wrapper.Disconnect(card, 0));
                // After Disconnect the handle no longer works, and Transmit returns null rather
                // than throwing.
                Assert.Null(wrapper.Transmit(card, new APDU(0x00, 0xA4, 0x00, 0x0C).COMMAND, protocol));
            }
            finally
            {
                wrapper.ReleaseContext(ctx);
            }
        }
    }

    public class pcscWrapperLocalWatchTests
    {
        private static readonly string Reader = StandIn.Reader;

        /// <summary>
        /// Waits half a second so watchReaders is already blocking before change runs. The watch
        /// must then return within ten seconds. Single throws if changes is null or does not hold
        /// exactly one entry for the reader.
        /// </summary>
        private static readerChange watchOnce(System.Action change)
        {
            pcscWrapperLocal wrapper = new pcscWrapperLocal();
            nuint ctx = wrapper.EstablishContext();
            readerChange[] changes = null;
            Thread watcher = new Thread(() => changes = wrapper.watchReaders(ctx));
            watcher.Start();
            Thread.Sleep(500);
            change();
            Assert.True(watcher.Join(10000));
            wrapper.ReleaseContext(ctx);
            return changes.Single(c => c.Reader == Reader);
        }

        [Fact]
        public void ReportsACardInsertedAndRemoved()
        {
            StandIn card = null;
            readerChange inserted = watchOnce(() => card = new StandIn("HBA"));
            Assert.True(inserted.CardInserted);
            Assert.False(inserted.CardRemoved);
            // The inserted event carries the new card's ATR.
            Assert.Equal(0x81, inserted.ATR[4]);

            // Reuses the card created during the first watch, so this watch sees its removal.
            readerChange removed = watchOnce(() => card.Remove());
            Assert.True(removed.CardRemoved);
            Assert.False(removed.CardInserted);
            Assert.False(removed.ReaderRemoved);
        }
    }
}
