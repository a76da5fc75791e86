/*
 * Lists file names of the UNICARD CSP by walking every entry from tcosVFS.ListAllFileEntries
 * inside one card transaction, and returns null if anything throws.
 */
using System;
using System.Collections.Generic;
using libPCSC;
using libSmartCard.Types;

namespace libSmartCard.Utility
{
    /// <summary>
    /// This class holds helper functions for the UNICARD-CSP
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CSPUniCard
    {
        public static string[] ListCSPFiles(SmartCard smartCard)
        {
                try
                {
                    smartCard.BeginTransaction();

                    List<string> erg = new List<string>();

                    List<FileEntry> arrFileEntries = tcosVFS.ListAllFileEntries(smartCard);
                    foreach (FileEntry fe in arrFileEntries)
                    {
                        // Plain file entries are always kept, whatever directory they sit in. A
                        // directory entry is kept only when its Dirname equals tcosVFS.NAME_MSCP.
                        if ( (!fe.isDirectory) || (fe.Dirname == tcosVFS.NAME_MSCP))
                            erg.Add(fe.Filename);
                    }

                    return erg.ToArray();
                }
                catch (Exception)
                {
                    return null;
                }
                finally
                {
                    smartCard.EndTransaction();
                }
        }
    }
}
