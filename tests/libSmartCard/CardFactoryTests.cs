/*
 * Tests CardFactory on top of the PC/SC readers. With the HBACard class fixture it checks the
 * reader list and its per-reader flags, reader queries, ATR text, chip-type lookup and Connect on
 * an empty reader. A microSD configuration makes the factory see only its one reader.
 * CardClassTests loads each StandIn profile in turn to check the SmartCard subclass that Connect
 * returns. The watch test lets a watching factory raise ReaderChanged for an insert and then a
 * removal.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using libPCSC;
using libPCSC.pcscWrapper;
using libSmartCard;
using libSmartCard.SmartCards;
using libSmartCard.UI;
using Xunit;

namespace Tests.libSmartCard
{
    public class CardFactoryTests : IClassFixture<HBACard>
    {
        [Fact]
        public void ListsTheReadersWithWhatTheyHold()
        {
            CardFactory factory = new CardFactory();
            // validContext is true once the constructor has obtained a context.
            Assert.True(factory.validContext);
            List<ReaderListItem> readers = factory.ListReaders();
            ReaderListItem hba = readers.Find(r => r.ReaderName == StandIn.Reader);
            // Each ReaderListItem carries flags for what the reader holds; the fixture's card
            // counts as HBA, TCOS and available.
            Assert.True(hba.IsHBA && hba.IsTCOS && hba.IsAvailable && !hba.IsEmpty);
            Assert.Equal("3B981101810005FF03000000F0", hba.ATRasString);
            ReaderListItem empty = readers.Find(r => r.ReaderName == "Virtual PCD 00 01");
            Assert.True(empty.IsEmpty);
            // An empty reader is reported as not available.
            Assert.False(empty.IsAvailable);

            Assert.True(factory.ReaderExists(StandIn.Reader));
            Assert.False(factory.ReaderExists("No Such Reader"));
            Assert.False(factory.ReaderEmpty(StandIn.Reader));
            Assert.True(factory.ReaderValidCard(StandIn.Reader));
            Assert.False(factory.ReaderValidCard("Virtual PCD 00 01"));
            // An unknown reader throws here as well, as a SmartCardException.
            Assert.Throws<SmartCardException>(() => factory.ReaderEmpty("No Such Reader"));
        }

        [Fact]
        public void TellsWhatTheATRSays()
        {
            CardFactory factory = new CardFactory();
            Assert.Equal("3B981101810005FF03000000F0", factory.getATRBytesAsString(StandIn.Reader));
            Assert.Equal("Infineon SLE 78CLX1440P", CardFactory.getChipType(factory.getATRBytes(StandIn.Reader)));
            Assert.False(factory.isContactless(StandIn.Reader));
            Assert.Equal("Infineon SLE 66CX642P", CardFactory.getChipType(HelperClass.HexStringToByte("3B9811018000056D0301000062")));
            // getChipType gives an empty string for an ATR it does not know.
            Assert.Equal("", CardFactory.getChipType(HelperClass.HexStringToByte("3B021450")));
        }

        [Fact]
        public void ConnectGivesNothingForAnEmptyReader()
        {
            CardFactory factory = new CardFactory();
            // Connect and easyConnect both give null for the empty reader. For the fixture's card,
            // easyConnect gives the generic SmartCard_ISO7816, unlike Connect, which picks the
            // class from the ATR.
            Assert.Null(factory.Connect("Virtual PCD 00 01"));
            Assert.Null(factory.easyConnect("Virtual PCD 00 01"));
            Assert.IsType<SmartCard_ISO7816>(factory.easyConnect(StandIn.Reader));
        }
    }

    public class CardFactoryMicroSdTests
    {
        [Fact]
        public void ListsItsOneReaderAsEmptyWithoutAnSDCard()
        {
            // A microSD configuration makes the factory list only the microSD reader.
            CardFactory factory = new CardFactory(new microSdConfiguration(""));
            try
            {
                List<ReaderListItem> readers = factory.ListReaders();
                Assert.Single(readers);
                Assert.Equal("microSD TCOS V3", readers[0].ReaderName);
                Assert.True(readers[0].IsEmpty);
                Assert.Null(factory.Connect("microSD TCOS V3"));
            }
            finally
            {
                // CleanUp runs even when an assert fails.
                factory.CleanUp();
            }
        }
    }

    /// <summary>
    /// Each profile in the reader in turn.
    /// </summary>
    public class CardClassTests : IDisposable
    {
        /// <summary>
        /// The card currently in the reader. connect removes it before loading the next profile,
        /// and Dispose removes it after the test.
        /// </summary>
        private StandIn myCard;

        private Type connect(string sProfile)
        {
            myCard?.Remove();
            myCard = new StandIn(sProfile);
            // Connect returns the SmartCard base type, so the runtime type shows which subclass
            // was chosen.
            SmartCard card = new CardFactory().Connect(StandIn.Reader);
            return card.GetType();
        }

        [Fact]
        public void ConnectPicksTheClassForTheATR()
        {
            // Each profile's ATR maps to its own class, and the ISO profile falls back to
            // SmartCard_ISO7816.
            Assert.Equal(typeof(SmartCard_HBA_Base), connect("HBA"));
            Assert.Equal(typeof(SmartCard_TCOS2), connect("TCOS2"));
            Assert.Equal(typeof(SmartCard_TCOS3), connect("TCOS3"));
            Assert.Equal(typeof(SmartCard_TCOS4), connect("TCOS4"));
            Assert.Equal(typeof(SmartCard_ISO7816), connect("ISO"));
        }

        public void Dispose()
        {
            myCard?.Remove();
        }
    }

    public class CardFactoryWatchTests
    {
        [Fact]
        public void ReportsACardInsertedAndRemoved()
        {
            // true makes the factory watch the readers. Events arrive on another thread, so every
            // access to the list is locked.
            CardFactory factory = new CardFactory(true);
            List<ReaderChangedArgs> events = new List<ReaderChangedArgs>();
            factory.ReaderChanged += (s, e) => { lock (events) events.Add(e); };
            // The wait lets the watch start before the card goes in.
            Thread.Sleep(500);
            StandIn card = new StandIn("TCOS3");
            // Polls for up to five seconds until the insert arrives before removing the card, so
            // the two events come in order.
            for (int i = 0; i < 50 && events.Count == 0; i++) Thread.Sleep(100);
            card.Remove();
            for (int i = 0; i < 50 && events.Count < 2; i++) Thread.Sleep(100);
            // CleanUp stops the watch before the count is checked, so no late event changes the
            // list.
            factory.CleanUp();
            lock (events)
            {
                Assert.Equal(2, events.Count);
                Assert.True(events[0].CardInserted && events[0].Reader == StandIn.Reader);
                Assert.True(events[1].CardRemoved && events[1].Reader == StandIn.Reader);
            }
        }
    }
}
