/*
 * Describes which commands an access rule applies to. It does this either as a bitmap of
 * instruction groups or as selected APDU header bytes (CLA, INS, P1, P2), where bits of the mode
 * byte flag which header bytes are present. The mode byte is also the DO's tag. An instance can be
 * built from a tag and value, rebuilt into a TLV, and queried by a single instruction or by a
 * packed command header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using libPCSC;
using System.Runtime.InteropServices;

namespace libSmartCard.Types
{
    /// <summary>
    /// Ojekt zur Umsetzung des AccessModeDO (Mode ID für Kommandos/Kommandotypen). DO == Data Object
    /// Es gibt 5 Varianten: Bitmuster (Kommandoset), Kommando im ganzen ohne Kommandolänge, Kommando + eine Länge des Kommandos,
    /// spezielles Kommando (1 Byte), spezielles Kommando mit Byte länge
    /// </summary>
    [ComVisible(true)]
    public class AccessModeDO
    {
        /// <summary>
        /// Modes serves both as the TLV tag and as the flag set that hasAPDUByte reads. Header
        /// bytes that are not flagged stay zero and are never serialized or compared.
        /// </summary>
        private byte Modes;
        private byte BitMap;
        private byte CLA;
        private byte INS;
        private byte P1;
        private byte P2;

        public AccessModeDO(byte Mode)
        {
            Modes = Mode;
        }
        public AccessModeDO(byte Mode, byte bitMap)
        {
            Modes = Mode;
            BitMap = bitMap;
        }
        /// <summary>
        /// Only mode 80 with exactly one value byte stores a bitmap here. Any other value,
        /// including mode 80 with more than one byte, is parsed as header bytes.
        /// </summary>
        public AccessModeDO(byte Mode, byte[] bytes)
        {
            Modes = Mode;
            if (Mode == 0x80)
            {
                if (bytes.Length == 1)
                {
                    BitMap = bytes[0];
                    return;
                }
            }
            // Header bytes are positional: each flagged byte takes the next value byte in CLA,
            // INS, P1, P2 order. A flagged byte with no value left stays zero, but the index still
            // advances.
            int i = 0;
            if (hasAPDUByte(APDUBytes.CLA))
            {
                if (i < bytes.Length)
                    CLA = bytes[i];
                i++;
            }
            if (hasAPDUByte(APDUBytes.INS))
            {
                if (i < bytes.Length)
                    INS = bytes[i];
                i++;
            }
            if (hasAPDUByte(APDUBytes.P1))
            {
                if (i < bytes.Length)
                    P1 = bytes[i];
                i++;
            }
            if (hasAPDUByte(APDUBytes.P2))
            {
                if (i < bytes.Length)
                    P2 = bytes[i];
                i++;
            }
        }
        public AccessModeDO(TLVObject tlv) : this(tlv.Tag, tlv.Value) { }
        public TLVObject getTLV()
        {
            List<byte> bytes = new List<byte>();
            bytes.Add(Modes);
            if (isBitMap())
            {
                bytes.Add(0x01);
                bytes.Add(BitMap);
            }
            else
            {
                bytes.Add(0x00);
                if (hasAPDUByte(APDUBytes.CLA))
                    bytes.Add(CLA);
                if (hasAPDUByte(APDUBytes.INS))
                    bytes.Add(INS);
                if (hasAPDUByte(APDUBytes.P1))
                    bytes.Add(P1);
                if (hasAPDUByte(APDUBytes.P2))
                    bytes.Add(P2);
                // Replaces the placeholder length with the number of header bytes written. For
                // example, with INS and P1 flagged the list is mode, 00, INS, P1, so the length
                // becomes 2.
                bytes[1] = (byte)(bytes.Count - 2);
            }

            return new TLVObject(bytes.ToArray());
        }

        /// <summary>
        /// Outside bitmap mode, only a mode byte of 84 can match, and then only by comparing INS.
        /// Instructions that are not in the switch never match a bitmap.
        /// </summary>
        public bool ContainsInstruction(byte Instruction)
        {
            // Each bit of the map stands for a group of instructions (AMEFBitMap), for instance
            // bit 01 for B0, B2 and A0.
            if (isBitMap())
                switch (Instruction)
                {
                    case 0xB0: case 0xB2: case 0xA0: return (BitMap & (byte)AMEFBitMap.ReadSearch) != 0;
                    case 0xD6: case 0xDC: return (BitMap & (byte)AMEFBitMap.Update) != 0;
                    case 0xE2: return (BitMap & (byte)AMEFBitMap.AppendRecord) != 0;
                    case 0x04: return (BitMap & (byte)AMEFBitMap.Deactivate) != 0;
                    case 0x44: return (BitMap & (byte)AMEFBitMap.Activate) != 0;
                    case 0xE6: return (BitMap & (byte)AMEFBitMap.Terminate) != 0;
                    case 0xE4: return (BitMap & (byte)AMEFBitMap.DeleteSelf) != 0;
                    default: return false;
                }
            else
                return (Modes == 0x84) && (INS == Instruction);
        }
        /// <summary>
        /// aBytes selects which header bytes to check, and bCommand holds those bytes packed in
        /// CLA, INS, P1, P2 order. For example, selecting INS and P1 with bCommand B0 00 compares
        /// INS with B0 and P1 with 00. An empty selection returns true, and bytes beyond those
        /// selected are not checked.
        /// </summary>
        public bool ContainsCommando(byte aBytes, byte[] bCommand)
        {
            if (bCommand.Length > 4) return false;
            int i = 0;
            if ((aBytes & (byte)APDUBytes.CLA) != 0)
            {
                if (!hasAPDUByte(APDUBytes.CLA)) return false;
                if (bCommand.Length <= i) return false;
                if (bCommand[i] != CLA) return false;
                i += 1;
            }
            if ((aBytes & (byte)APDUBytes.INS) != 0)
            {
                if (!hasAPDUByte(APDUBytes.INS)) return false;
                if (bCommand.Length <= i) return false;
                if (bCommand[i] != INS) return false;
                i += 1;
            }
            if ((aBytes & (byte)APDUBytes.P1) != 0)
            {
                if (!hasAPDUByte(APDUBytes.P1)) return false;
                if (bCommand.Length <= i) return false;
                if (bCommand[i] != P1) return false;
                i += 1;
            }
            if ((aBytes & (byte)APDUBytes.P2) != 0)
            {
                if (!hasAPDUByte(APDUBytes.P2)) return false;
                if (bCommand.Length <= i) return false;
                if (bCommand[i] != P2) return false;
                i += 1;
            }
            return true;
        }

        private bool isBitMap()
        {
            return Modes == (byte)AccessTags.BitMap;
        }
        /// <summary>
        /// True when the mode byte shares any bit with the given APDUBytes flag.
        /// </summary>
        private bool hasAPDUByte(APDUBytes aByte)
        {
            return (Modes & (byte)aByte) != 0;
        }
    }
}
