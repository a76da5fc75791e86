/*
 * Walks the readers once, printing each with its ATR or a no-card note while keeping the first
 * available one, then connects to it and prints the card's number, type and PIN 01 state; exit
 * code 1 means no available reader, 0 a finished run.
 */
using System;
using libSmartCard;
using libSmartCard.UI;

namespace Examples
{
    /// <summary>
    /// Beispiel: listet die Leser, verbindet sich mit der ersten erkannten Karte und zeigt
    /// Kartennummer, Kartentyp und den Zustand von PIN 01.
    /// </summary>
    static class Program
    {
        static int Main()
        {
            CardFactory factory = new CardFactory();
            ReaderListItem found = null;
            foreach (ReaderListItem reader in factory.ListReaders())
            {
                Console.WriteLine(reader.ReaderName + " | " + (reader.IsEmpty ? "keine Karte" : reader.ATRasString));
                // found == null keeps the first available reader; later readers are only printed.
                if (found == null && reader.IsAvailable)
                    found = reader;
            }
            if (found == null)
            {
                Console.WriteLine("Keine Karte gefunden.");
                return 1;
            }
            SmartCard card = factory.Connect(found.ReaderName);
            Console.WriteLine("Kartennummer: " + card.getCardNumber());
            Console.WriteLine("Kartentyp: " + card.getCardType());
            libSmartCard.PinStatus pin = card.getPinStatus(0x01);
            // The order matters: a transport PIN is reported before any lock, and the retry count
            // appears only for a found, unlocked, non-transport PIN.
            if (!pin.Found)
                Console.WriteLine("PIN 01: nicht vorhanden");
            else if (pin.NullPin)
                Console.WriteLine("PIN 01: Transport-PIN");
            else if (pin.Locked)
                Console.WriteLine("PIN 01: gesperrt");
            else
                Console.WriteLine("PIN 01: " + pin.RetryCount + " Versuche");
            return 0;
        }
    }
}
