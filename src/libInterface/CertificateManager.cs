/*
 * Reads, writes, overwrites and deletes X.509 certificates on a smart card, kept either in binary
 * files or in records, and finds free key and certificate slots. It also imports certificates
 * chosen through Windows file dialogs and checks whether a certificate is in the Windows
 * certificate stores. The instance methods only forward to the static overloads, supplying the
 * stored card and language. Most card-touching static methods open a card transaction, select the
 * application by AID and then the file by FID, and end the transaction in a finally block. The
 * import wrappers hold one transaction while inner helpers open their own, so Begin/End calls
 * nest. Failures come back as null, false or a CardResponse rather than as exceptions, and prompts
 * are shown in German or English depending on the language value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates; 

using libSmartCard;
using libPCSC;
using libSmartCard.Types;

namespace libInterface
{
	public class CertificateManager
	{
		/// <summary>
		/// Card used by every instance overload; the static methods take the card as a parameter
		/// instead.
		/// </summary>
		private SmartCard myCard;
		private libSmartCard.UI.Languages myLanguage;
		private Control myParent;

		/// <summary>
		/// Changing this affects the prompts and dialog texts of all later instance calls, since
		/// each one passes the current value on.
		/// </summary>
		public libSmartCard.UI.Languages MyLanguage
		{
			get
			{
				return myLanguage;
			}
			set
			{
				myLanguage = value;
			}
		}
		/// <summary>
		/// Card, language and parent control are stored for the instance overloads; nothing touches
		/// the card here.
		/// </summary>
		public CertificateManager( SmartCard Card, libSmartCard.UI.Languages l, Control p )
		{
			myCard = Card;
			myLanguage = l;
			myParent = p;
		}

		public X509Certificate2 LoadCert( KeyInfo k )
		{
			// For record-oriented keys the record number string is passed, so a single record is
			// read; otherwise an empty string makes LoadCert read the whole binary file.
			return LoadCert( myCard, k.Aid, k.CertificateFile, k.RecordOriented ? k.CertificateRecord : "" );
		}

		public X509Certificate2 LoadCert( string AID, string FID )
		{
			return LoadCert( myCard, AID, FID );
		}

		public X509Certificate2 LoadCert( string Path )
		{
			return LoadCert( myCard, Path );
		}

		public bool Overwrite( string AID, string FID )
		{
			return Overwrite( myLanguage, myCard, AID, FID );
		}

		public X509Certificate2 getCertificateFromFile()
		{
			return getCertificateFromFile( myLanguage );
		}

		public CardResponse writeCertificateToExistingFile( X509Certificate2 Cert, string AID, string FID )
		{
			return writeCertificateToExistingFile( Cert, myCard, AID, FID );
		}

		public CardResponse writeCertificateToNewFile( X509Certificate2 Cert, string AID, string FID, FCP FileFCP ) 
		{
			return writeCertificateToNewFile( Cert, myCard, AID, FID, FileFCP ); 
		}

		public bool importCert( string AID, string FID, string FIDPublic, string RNR, bool deletable )
		{
			return importCert( myLanguage, myCard, AID, FID, FIDPublic, RNR, deletable );
		}
		public bool importCert( X509Certificate2 Cert, string AID, string FID, string FIDPublic, string RNR, bool deletable )
		{
			return importCert( Cert, myLanguage, myCard, AID, FID, FIDPublic, RNR, deletable );
		}

		public void saveCert( X509Certificate2 myX509Cert )
		{
			saveCert( myLanguage, myX509Cert );
		}

		/// <summary>
		/// The instance form is never silent, so the confirmation and result message boxes appear
		/// for German and English.
		/// </summary>
		public bool DeleteCert( string AID, string FID, string RNR, bool CertDeletable )
		{
			return DeleteCert( AID, FID, RNR, CertDeletable, false );
		}

		public  bool DeleteCert( string AID, string FID, string RNR, bool CertDeletable, bool bSilent )
		{
			return DeleteCert( myLanguage, myCard, AID, FID, RNR, CertDeletable, bSilent );
		}

		/// <summary>
		/// Extracts the CN value from a distinguished-name string, starting after the first "CN=".
		/// A value that begins with a quote runs to the next quote; otherwise it runs to the first
		/// comma or to the end. Example: "CN=Test, O=X" gives "Test", and "CN=\"A, B\", O=X" gives
		/// "A, B". A null subject or one without "CN=" is returned unchanged. So is a quoted value
		/// with no closing quote, because Substring then throws and the catch falls through.
		/// </summary>
		public static string getCNFromSubject( string Subject ) 
		{
			try
			{
				if ( null != Subject && Subject.Contains( "CN=" ) )
				{
					int iPos = Subject.IndexOf( "CN=" );
					string sCN = Subject.Substring( iPos + 3 );
					if ( sCN.StartsWith( "\"" ) )
					{
						sCN = sCN.Substring( 1 );
						int iPos2 = sCN.IndexOf( "\"" );
						sCN = sCN.Substring( 0, iPos2 );
						return sCN;
					}
					else if ( sCN.Contains( "," ) )
					{
						int iPos2 = sCN.IndexOf( "," );
						sCN = sCN.Substring( 0, iPos2 );
					}
					return sCN;
				}
			}
			catch (Exception)
			{}

			return Subject;
		}

		public static bool Overwrite( libSmartCard.UI.Languages l, SmartCard myCard, string AID, string FID )
		{
			// Always recreates the file through writeCertificateToExistingFile rather than padding
			// the certificate into a fixed-size buffer.
			return OverwriteEx( l, myCard, AID, FID, true );
		}

		/// <summary>
		/// Loads the certificate now in the file and asks the user for a replacement file; nothing
		/// is written unless both exist. If the public keys differ, German and English users must
		/// press OK to go on; for other languages no prompt appears and the write goes ahead. With
		/// bReCreate the file is rewritten at the certificate's size; otherwise the certificate is
		/// zero-padded into a fixed 4095-byte buffer. True is returned only after a successful
		/// write.
		/// </summary>
		public static bool OverwriteEx( libSmartCard.UI.Languages l, SmartCard myCard, string AID, string FID, bool bReCreate )
		{
			// LoadCert ends its own transaction before the file dialog opens, so the card
			// transaction is not held while the user chooses a file.
			X509Certificate2 curCert = LoadCert( myCard, AID, FID );
			X509Certificate2 NewCert = getCertificateFromFile( l );
			if ( null != NewCert && null != curCert )
			{
				if ( null == curCert )
					return false;
				if ( !CertHelper.equalByteArray( NewCert.PublicKey.EncodedKeyValue.RawData, curCert.PublicKey.EncodedKeyValue.RawData ) )
				{
					if (l == libSmartCard.UI.Languages.German)
					{
						if ( MessageBox.Show( "Der öffentliche Schlüssel passt nicht zum Zertifikat. Trotzdem überschreiben?", "Öffentlicher Schlüssel passt nicht", MessageBoxButtons.OKCancel, MessageBoxIcon.Error ) != DialogResult.OK )
							return false;
					}
					else if (l == libSmartCard.UI.Languages.English)
					{
						if ( MessageBox.Show( "The public key doesn't fit! Renew anyway?", "Public Key mismatch", MessageBoxButtons.OKCancel, MessageBoxIcon.Error ) != DialogResult.OK )
							return false;
					}
				}

				CardResponse cr;
				if ( bReCreate )
					cr = writeCertificateToExistingFile( NewCert, myCard, AID, FID );
				else
					cr = OverwriteCertificateToExistingFile( NewCert, myCard, AID, FID, 4095 ); // always 4095 bytes
				if ( cr.Success )
				{
					if (l == libSmartCard.UI.Languages.German)
						MessageBox.Show( "Zertifikat erfolgreich überschrieben !" );
					else if (l == libSmartCard.UI.Languages.English)
						MessageBox.Show( "Certificate successfully overridden" );
					return true;
				}
				else
				{
					if (l == libSmartCard.UI.Languages.German)
						MessageBox.Show( cr.Info + cr.Function, "Überschreiben des Zertifikats fehlgeschlagen !" );
					else if (l == libSmartCard.UI.Languages.English)
						MessageBox.Show( cr.Info + cr.Function, "Override of certificate failed!" );
				}
			}
			return false;
		}

		/// <summary>
		/// Selects by a full path instead of by AID and FID, reads the whole binary file and lets
		/// CertGenerator cut off trailing padding. Null is returned for a null card, an empty path,
		/// a failed select or read, or any exception. EndTransaction runs in the finally block, so
		/// it also runs on the early returns.
		/// </summary>
		public static X509Certificate2 LoadCert( SmartCard myCard, string sPath ) 
		{
			if ( null == myCard || "" == sPath )
				return null;
			try
			{
				myCard.BeginTransaction();
				if ( !myCard.SelectFilePath( sPath, eFileInfo.FileInfo_NONE ).Success )
					return null;

				CardResponse r = myCard.readBinaryFile();
				if ( !r.Success )
					return null;

				byte[] bCert = r.Response;

			return CertGenerator( r.Response );
			}
			catch (Exception) { }
			finally
			{ 
				myCard.EndTransaction(); 
			}
			return null;
		}

		public static X509Certificate2 LoadCert( SmartCard myCard, string AID, string FID )
		{
			return LoadCert( myCard, AID, FID, "" );
		}
		/// <summary>
		/// AID and FID are hex strings converted to bytes before selection. An empty RNR reads the
		/// whole binary file; otherwise RNR is parsed as a decimal integer and that record is read.
		/// A non-numeric or null RNR throws inside the try, and the catch leads to a null result.
		/// </summary>
		public static X509Certificate2 LoadCert( SmartCard myCard, string AID, string FID, string RNR )
		{
			if ( null == myCard || "" == AID || "" == FID )
				return null;
			try
			{
				myCard.BeginTransaction();
				// test for correct application
				if ( !myCard.SelectApplicationbyAppID( SBConvert.HexStringToByte( AID ) ).Success )
					return null;

				// test for correct file
				if ( !myCard.SelectFilebyID( SBConvert.HexStringToByte( FID ) ).Success )
					return null;

				CardResponse r;
				if ( RNR.Length == 0 )
					r = myCard.readBinaryFile();
				else
					r = myCard.readRecord( System.Convert.ToInt32( RNR ) );

				if ( !r.Success )
					return null;

				return CertGenerator( r.Response );
			}
			catch (Exception) { }
			finally
			{
				myCard.EndTransaction();
			}

			return null;
		}

		/// <summary>
		/// Uses the same selection sequence as LoadCert but only checks the header with CertOK
		/// instead of building a certificate. It therefore reports whether the file starts with a
		/// plausible certificate, not whether the certificate parses.
		/// </summary>
		public static bool CertThere( SmartCard myCard, string AID, string FID )
		{
			if ( null == myCard || "" == AID || "" == FID )
				return false;
			try
			{
				myCard.BeginTransaction();
				// test for correct application
				if ( !myCard.SelectApplicationbyAppID( SBConvert.HexStringToByte( AID ) ).Success )
					return false;

				// test for correct file
				if ( !myCard.SelectFilebyID( SBConvert.HexStringToByte( FID ) ).Success )
					return false;

				// The whole file is read: CertOK needs the certificate's declared length.
				CardResponse r = myCard.readBinaryFile();
				if ( !r.Success )
					return false;

				byte[] CertStart = r.Response;
				return CertOK( CertStart );
				}
			catch (Exception) { }
			finally
			{
				myCard.EndTransaction();
			}

			return false;
		}


		/// <summary>
		/// Accepts data whose first byte is 0x30, the DER SEQUENCE tag, and whose declared length
		/// fits within the array. Example: data starting 30 82 04 10 declares 0x0410 + 4 = 1044
		/// bytes, so a 4095-byte padded file passes. A 1000-byte array fails, because copying runs
		/// past its end and the catch returns false. Empty or very short arrays also end in the
		/// catch.
		/// </summary>
		public static bool CertOK(byte[] bCert)
		{
			if (null == bCert)
				return false; // no certificate if null!
			try
			{
				// test for one-byte size, two-byte size of certificate
				int iLen = 0;
				if (bCert[0] != 48)
					return false;
				// Byte 1 is not read; the formula takes bytes 2 and 3 as a two-byte length and
				// adds the four header bytes.
				iLen += (bCert[2] << 8) + bCert[3] + 4;
				if (bCert.Length != iLen) // longer certificates will be shortened
				{
					byte[] ba = new byte[iLen];
					for (int i = 0; i < ba.Length; i++)
						ba[i] = bCert[i];
					bCert = ba;
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
	}

		/// <summary>
		/// Turns raw card data into an X509Certificate2. The declared length from bytes 2 and 3
		/// plus four cuts away the zero padding that the fixed-size writes in this class leave
		/// after the DER data, so the constructor gets only the declared bytes. If bytes 4 to 8
		/// match the fixed five-byte pattern below, the data is taken as wrapped and the inner
		/// certificate is extracted. Any index or parse failure returns null.
		/// </summary>
		public static X509Certificate2 CertGenerator( byte[] bCert )
		{
			if ( null == bCert )
				return null; // no certificate if null!
			try
			{
				// test for one-byte size, two-byte size of certificate
				int iLen = 0;
				if ( bCert[0] != 0x30 )
					return null;
				iLen += ( bCert[2]<<8 ) + bCert[3] + 4;

				if ( bCert.Length != iLen ) // certificates will be shortened
				{
					byte[] ba = new byte[iLen];
					for ( int i=0; i<ba.Length; i++ )
						ba[i] = bCert[i];
					bCert = ba;
				}

				// test for three-byte size of certificate
				if ( bCert[4] == 0x06 &&
					bCert[5] == 0x03 &&
					bCert[6] == 0x55 &&
					bCert[7] == 0x04 &&
					bCert[8] == 0x24 )
				{
					// The inner certificate starts at offset 9, so its length bytes sit at 11 and
					// 12. Example: if bytes 9 to 12 are 30 82 02 00, the inner certificate is
					// 0x0200 + 4 = 516 bytes, copied from offset 9 onward.
					iLen = (bCert[11]<<8) + bCert[12] + 4;
					byte[] ba = new byte[iLen];
					for (int i = 0; i < ba.Length; i++)
						ba[i] = bCert[9 + i];
					bCert = ba;
				}

				return new X509Certificate2( bCert );
			}
			catch (Exception) { }
			return null;
		}

		/// <summary>
		/// Copies the certificate into a buffer of exactly iLenBytes bytes that is zero after the
		/// certificate, so the whole written range is replaced and no bytes of a longer old
		/// certificate remain in it. CertGenerator later cuts the data at the declared length. A
		/// certificate longer than iLenBytes gets a "File too smal!" response and is not written.
		/// AID and FID are passed to the card as strings here.
		/// </summary>
		public static CardResponse OverwriteCertificateToExistingFile( X509Certificate2 Cert, SmartCard myCard, string AID, string FID, int iLenBytes )
		{
			byte[] bCert;
			try
			{
				bCert = new byte[iLenBytes];	// now all certificates here will have up-to-date length (not longer) to correctly cut any strange
				if ( Cert.RawData.Length <= iLenBytes )
					Cert.RawData.CopyTo( bCert, 0 );
				else
					return new CardResponse( 0,0, null, "File too smal!", "OverwriteCertificateToExistingFile" );

				myCard.BeginTransaction();
				CardResponse cr = myCard.SelectApplicationbyAppID( AID );
				if ( !cr.Success )
					return cr;
				cr = myCard.SelectFilebyID( FID );
				if ( !cr.Success )
					return cr;
				
				CardResponse crRet = myCard.writeBinaryFile(bCert);
				return crRet;	
			}
			catch (Exception) 
			{
				return new CardResponse( 0,0, null, "An Exception occured!", "writeCertificateToExistingFile" );
			}
			finally
			{
				myCard.EndTransaction();
			}
		}

		/// <summary>
		/// Writes exactly the certificate's raw bytes through writeBinaryFileResize, which also
		/// receives the FID converted to bytes; no padding is added. A failed application or file
		/// selection returns that card response unchanged, and an exception becomes a response
		/// naming this method.
		/// </summary>
		public static CardResponse writeCertificateToExistingFile( X509Certificate2 Cert, SmartCard myCard, string AID, string FID )
		{
			try
			{
				myCard.BeginTransaction();
				CardResponse cr = myCard.SelectApplicationbyAppID( AID );
				if ( !cr.Success )
					return cr;
				cr = myCard.SelectFilebyID( FID );
				if ( !cr.Success )
					return cr;
				
				CardResponse crRet = myCard.writeBinaryFileResize( Cert.RawData, SBConvert.HexStringToByte( FID ) );
				return crRet;	
			}
			catch (Exception) 
			{
				return new CardResponse( 0,0, null, "An Exception occured!", "writeCertificateToExistingFile" );
			}
			finally
			{
				myCard.EndTransaction();
			}
		}

		/// <summary>
		/// Needs the target file to be absent: if FID can be selected, it stops with a "File
		/// exists!" response. Callers replacing a file must therefore delete it first, as the
		/// import methods do. The file is then created from FileFCP and filled through
		/// writeBinaryFileResize. A null certificate, card or FCP is rejected before any card
		/// command.
		/// </summary>
		public static CardResponse writeCertificateToNewFile( X509Certificate2 Cert, SmartCard myCard, string AID, string FID, FCP FileFCP ) 
		{
			CardResponse cr = null;
			try
			{
				if ( null == Cert || null == myCard || null == FileFCP)
					return new CardResponse( 0,0, null, "Invalid parameters!", "writeCertificateToNewFile" );

				myCard.BeginTransaction();
				cr = myCard.SelectApplicationbyAppID( AID );
				if ( !cr.Success )
					return cr;
			
				cr = myCard.SelectFilebyID( FID );
				if ( cr.Success ) // file should not be selectable
					return new CardResponse( 0xA4,0, null, "File exists!", "writeCertificateToNewFile" );
		
				cr = myCard.createFile( FileFCP );
				if ( !cr.Success )
					return cr;

				cr = myCard.writeBinaryFileResize( Cert.RawData, SBConvert.HexStringToByte( FID ) );
				return cr;
			}
			catch (Exception) 
			{
				return new CardResponse( 0,0, null, "An Exception occured!", "writeCertificateToNewFile" );
			}
			finally
			{
				if ( null != myCard )
					myCard.EndTransaction();
			}
		}

		/// <summary>
		/// RNR is passed as a string to updateRecordIntNr, which receives the raw certificate as
		/// the new content of that record in the selected file.
		/// </summary>
		public static CardResponse writeCertificateToExistingRecord( X509Certificate2 Cert, SmartCard myCard, string AID, string FID, string RNR ) 
		{
			try
			{
				myCard.BeginTransaction();
				CardResponse cr = myCard.SelectApplicationbyAppID( AID );
				if ( !cr.Success )
					return cr;
				cr = myCard.SelectFilebyID( FID );
				if ( !cr.Success )
					return cr;
				
				CardResponse crRet = myCard.updateRecordIntNr( RNR, Cert.RawData );
				return crRet;
			}
			catch (Exception) 
			{
				return new CardResponse( 0,0, null, "An Exception occured!", "writeCertificateToExistingRecord" );
			}
			finally
			{
				myCard.EndTransaction();
			}
		}

		/// <summary>
		/// appendRecord adds the certificate as a new record in the selected file; no record number
		/// is chosen here.
		/// </summary>
		public static CardResponse writeCertificateToNewRecord( X509Certificate2 Cert, SmartCard myCard, string AID, string FID )
		{
			try
			{
				myCard.BeginTransaction();
				CardResponse cr = myCard.SelectApplicationbyAppID( AID );
				if ( !cr.Success )
					return cr;
				cr = myCard.SelectFilebyID( FID );
				if ( !cr.Success )
					return cr;
				
				CardResponse crRet = myCard.appendRecord( Cert.RawData );
				return crRet;
			}
			catch (Exception) 
			{
				return new CardResponse( 0,0, null, "An Exception occured!", "writeCertificateToNewRecord" );
			}
			finally
			{
				myCard.EndTransaction();
			}
		}

		/// <summary>
		/// Shows an open-file dialog with German text for German and English text for every other
		/// language. The chosen file's bytes are parsed as a certificate. Cancel, an unreadable
		/// file or invalid certificate data all return null.
		/// </summary>
		public static X509Certificate2 getCertificateFromFile( libSmartCard.UI.Languages l )
		{
			try
			{
				OpenFileDialog dlg = new OpenFileDialog();
				if (l == libSmartCard.UI.Languages.German)
				{
					dlg.Title = "Zertifikat auswählen";
					dlg.Filter = "Zertifikatsfiles|*.crt;*.cer|Alle Dateien|*.*";
				}
				else
				{
					dlg.Title = "Choose certificate";
					dlg.Filter = "Certificate File|*.crt;*.cer|All Files|*.*";
				}
				if ( dlg.ShowDialog() == DialogResult.OK )
				{
					byte[] bCert = System.IO.File.ReadAllBytes( dlg.FileName );
					return new X509Certificate2( bCert );
				}
			}
			catch (Exception) {}

			return null;
		}

		/// <summary>
		/// With a non-empty RNR, the record is overwritten with a single zero byte and erased only
		/// if that update fails; a leading zero byte is what emptyOrInvalid treats as a free slot.
		/// With an empty or null RNR, the file is deleted, and emptied if the delete fails. If the
		/// application select fails, that response is returned.
		/// </summary>
		public static CardResponse deleteCertificate( SmartCard myCard, string AID, string FID, string RNR, bool CertDeletable )
		{
			try
			{
				if ( null == RNR )
					RNR = "";

				myCard.BeginTransaction();
				CardResponse cr = myCard.SelectApplicationbyAppID( AID );
				if ( cr.Success )
				{
					if ( RNR.Length > 0 )
					{
						cr = myCard.SelectFilebyID( FID );
						if ( cr.Success )
						{
							cr = myCard.updateRecordIntNr( RNR, new byte[1] ); // write the 0 byte!
							if ( !cr.Success )
								cr = myCard.eraseRecord( RNR );
						}
					}
					else 
					{
						cr = myCard.deleteFile(FID);
						if ( !cr.Success )
							cr = myCard.emptyFile(FID);
					}
				}
				return cr;
			}
			catch (Exception) 
			{
				return new CardResponse( 0,0, null, "An Exception occured!", "deleteCertificate" );
			}
			finally
			{
				myCard.EndTransaction();
			}
		}

		/// <summary>
		/// Form for binary files: the empty RNR makes the other overload read the first five bytes
		/// of the file.
		/// </summary>
		private static bool emptyOrInvalid(string FileID, SmartCard myCard) { return emptyOrInvalid( FileID, "", myCard ); }

		/// <summary>
		/// Decides whether a slot counts as free. The slot is free when the read fails, returns no
		/// response, or gives a first byte of 0x00 or 0xFF. For binary slots a file that cannot be
		/// selected also counts as free; for record slots it counts as not free. The caller must
		/// already have selected the application, and this runs inside the caller's transaction.
		/// </summary>
		private static bool emptyOrInvalid(string FileID, string RNR, SmartCard myCard)
		{
			CardResponse cr = null;
			if (null == RNR)
				RNR = "";

			if ( RNR.Length > 0 )
			{
				if (!myCard.SelectFilebyID(FileID).Success)
					return false;

				cr = myCard.readRecordIntNr( RNR );
			}
			else
			{
				if ( !myCard.SelectFilebyID( FileID ).Success)
					return true;

				cr = myCard.readBinaryFile( 5 );
			}
			if (null == cr)
				return true;
			if ( !cr.Success || cr.Response[0]==0 || cr.Response[0]==0xFF )
				return true;
			return false;
		}

		/// <summary>
		/// Walks the keys in list order and returns the first one whose ECC key size matches the
		/// bundle and whose public-key file or record is free according to emptyOrInvalid. Null
		/// means no slot matched or an exception occurred. The transaction ends in the finally
		/// block on every path.
		/// </summary>
		public static KeyInfo getFreeKeySlot(ECCBundle ec, KeyInfo[] myKeys, SmartCard myCard)
		{

			string AID = "";
			try
			{
				myCard.BeginTransaction();
				foreach (KeyInfo k in myKeys)
				{
					if (k.KeysizeinBitsECC != ec.KeySizeInBits)
						continue;

					// AID starts empty, so the first entry with a non-empty AID selects its
					// application. After that, a selection happens only when consecutive entries
					// have different AIDs.
					if (AID != k.Aid)
					{
						// select application here
						myCard.SelectApplicationbyAppID(k.Aid);
						AID = k.Aid;
					}

					if (emptyOrInvalid(k.PublicKeyFile, k.PublicKeyRecord, myCard))
						return k;
				}
				return null;
			}
			catch (Exception) {}
			finally
			{ 
				myCard.EndTransaction(); 
			}
			return null;
		}

		/// <summary>
		/// Same search without the key-size filter: the first key whose public-key slot is free is
		/// returned.
		/// </summary>
		public static KeyInfo getFreeKeySlot(KeyInfo[] myKeys, SmartCard myCard)
		{
			string AID = "";
			try
			{
				myCard.BeginTransaction();
				foreach (KeyInfo k in myKeys)
				{
					if (AID != k.Aid)
					{
						// select application here
						myCard.SelectApplicationbyAppID(k.Aid);
						AID = k.Aid;
					}

					if (emptyOrInvalid(k.PublicKeyFile, k.PublicKeyRecord, myCard))
						return k;
				}
				return null;
			}
			catch (Exception) {}
			finally
			{ 
				myCard.EndTransaction(); 
			}
			return null;
		}

		/// <summary>
		/// Returns the first key whose certificate slot is free and whose public key, read from the
		/// card by KeyManager.getPublicKeyData, is matched by CertHelper.ContainsByteArray against
		/// the bundle's public key bytes. Keys whose card public key cannot be read are skipped.
		/// </summary>
		public static KeyInfo getFreeCertSlot(ECCBundle ec, KeyInfo[] myKeys, SmartCard myCard)
		{
			string AID = "";
			try
			{
				myCard.BeginTransaction();

				foreach (KeyInfo k in myKeys)
				{
					if (AID != k.Aid)
					{
						// select application here
						myCard.SelectApplicationbyAppID(k.Aid);
						AID = k.Aid;
					}

					if (emptyOrInvalid(k.CertificateFile, k.CertificateRecord, myCard))
					{
						byte[] bCardPublicKey = KeyManager.getPublicKeyData(myCard, k, false);
						if (bCardPublicKey != null && CertHelper.ContainsByteArray(ec.bPublicKey, bCardPublicKey))
							return k;
					}
				}
				return null;
			}
			catch (Exception) {}
			finally
			{ 
				myCard.EndTransaction(); 
			}
			return null;
		}

		/// <summary>
		/// Like the ECC form, but the card key is compared with the certificate's encoded public
		/// key. A certificate is therefore only placed in a free slot whose key on the card matches
		/// it.
		/// </summary>
		public static KeyInfo getFreeCertSlot(X509Certificate2 Cert, KeyInfo[] myKeys, SmartCard myCard)
		{

			string AID = "";
			try
			{
				myCard.BeginTransaction();

				foreach (KeyInfo k in myKeys)
				{
					if (AID != k.Aid)
					{
						// select application here
						myCard.SelectApplicationbyAppID(k.Aid);
						AID = k.Aid;
					}

					if (emptyOrInvalid(k.CertificateFile, k.CertificateRecord, myCard))
					{
						byte[] bCardPublicKey = KeyManager.getPublicKeyData(myCard, k, false);
						if (bCardPublicKey != null)
						{
							byte[] bCertPublicKey = Cert.PublicKey.EncodedKeyValue.RawData;
							if (CertHelper.ContainsByteArray(bCertPublicKey, bCardPublicKey))
								return k;
						}
					}
				}
				return null;
			}
			catch (Exception) {}
			finally
			{ 
				myCard.EndTransaction(); 
			}
			return null;
		}

		/// <summary>
		/// Asks the user for a certificate file first; if the dialog is cancelled or the file is
		/// unreadable, false is returned and the card is not touched.
		/// </summary>
		public static bool importCert( libSmartCard.UI.Languages l, SmartCard myCard, string AID, string FID, string FIDPublic, string RNR, bool deletable )
		{
			X509Certificate2 myCert;

			if ((myCert = getCertificateFromFile(l)) != null)
				return importCert( myCert, l, myCard, AID, FID, FIDPublic, RNR, deletable );
			return false;
		}

		/// <summary>
		/// Runs importCertEnveloped inside one transaction, so the key check, any file deletion and
		/// the write happen in one card session. writeCertificateToNewFile opens a nested
		/// transaction inside it.
		/// </summary>
		public static bool importCert( X509Certificate2 NewCert, libSmartCard.UI.Languages l, SmartCard myCard, string AID, string FID, string FIDPublic, string RNR, bool deletable )
		{
			myCard.BeginTransaction();
			bool bRet = importCertEnveloped( NewCert, l, myCard, AID, FID, FIDPublic, RNR, deletable );
			myCard.EndTransaction();
			return bRet;
		}

		/// <summary>
		/// Same wrapper for importCertOnly, which skips the public-key comparison.
		/// </summary>
		public static bool importCertonly( X509Certificate2 NewCert, libSmartCard.UI.Languages l, SmartCard myCard, string AID, string FID, string RNR, bool deletable )
		{
			myCard.BeginTransaction();
			bool bRet = importCertOnly( NewCert, l, myCard, AID, FID, RNR, deletable );
			myCard.EndTransaction();
			return bRet;
		}

		/// <summary>
		/// Checks that the new certificate belongs to a key on the card before writing it. The
		/// card's public key is read from FIDPublic and unwrapped from its TLV form. If the
		/// certificate key and the card key do not match by CertHelper.ContainsByteArray, the user
		/// must answer Yes to go on; No or Cancel abort. The write then takes one of three paths
		/// chosen by deletable and RNR.
		/// </summary>
		public static bool importCertEnveloped( X509Certificate2 NewCert, libSmartCard.UI.Languages l, SmartCard myCard, string AID, string FID, string FIDPublic, string RNR, bool deletable )
		{
			if ( null == RNR )
				RNR = "";

			if ( null == NewCert )
				return false;

			CardResponse r = myCard.SelectApplicationbyAppID( AID );
			if ( !r.Success )
				return false;
			r = myCard.SelectFilebyID( FIDPublic, libPCSC.eFileInfo.FileInfo_FCP );
			if ( !r.Success )
				return false;

			string sCurveType = "";
			// The key algorithm's friendly name is upper-cased so that it can be compared with
			// KeyInfo.ECC.
			if ( null != NewCert && null != NewCert.PublicKey && null != NewCert.PublicKey.Oid && null != NewCert.PublicKey.Oid.FriendlyName )
				sCurveType = NewCert.PublicKey.Oid.FriendlyName.ToUpper();

			byte[] bPublicKey = KeyManager.ReadPublicKeyData( myCard, FIDPublic, sCurveType, AID, RNR, true );
			// An empty type, left when the certificate gives no friendly name, also takes this
			// branch. Here the value of the 0x86 sub-object is used when it is present; otherwise
			// the raw read data is kept.
			if (sCurveType == KeyInfo.ECC || sCurveType == "")
			{
				if ( bPublicKey != null )
				{
					TLVObject obj = new TLVObject( bPublicKey );
					if ( obj != null )
					{
						obj = obj.getSubObject( 0x86 );
						if ( obj != null )
						{
							bPublicKey = obj.Value;
						}
					}
				}
			}
			else
			{
				// For other algorithms the value of the 0x81 sub-object replaces the read data
				// when that sub-object exists.
				TLVObject obj = new TLVObject( bPublicKey );
				if ( obj.getSubObject( 0x81 ) != null )
				{
					bPublicKey = obj.getSubObject( 0x81 ).Value;
				}
			}
			
			bool bOK = true;
			byte[] NewPublicKey = null;
			if ( null != NewCert && null != NewCert.PublicKey && null != NewCert.PublicKey.EncodedKeyValue && null != NewCert.PublicKey.EncodedKeyValue.RawData )
				NewPublicKey = NewCert.PublicKey.EncodedKeyValue.RawData;

			if ( null == bPublicKey || null == NewPublicKey )
				return false; // something weird here!

			// German is the default text, so every language other than English, including unknown,
			// sees German prompts.
			string sMessage = "Dennoch installieren ?";
			string sHead = "Zertifikat entspricht nicht dem Schlüssel auf der Karte !";
			if (l == libSmartCard.UI.Languages.English)
			{
				sMessage = "Install anyway?";
				sHead = "Certificate differs from public key on Card !";
			}

			// KeyCheck
			if ( !CertHelper.ContainsByteArray( NewPublicKey, bPublicKey ) )
				bOK = MessageBox.Show( sMessage, sHead, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning ) == DialogResult.Yes;

			if ( bOK )
			{
				bool bRetVal = false;
				// The target is selected with FCP information so that its current size is known;
				// that size limits the in-place binary write below.
				r = myCard.SelectFilebyID( FID, eFileInfo.FileInfo_FCP );
				if (null == r)
					return false;
				FCP curFCP = myCard.getFCPFromData(r.Response);
				if ( null == curFCP )
					return false; // can't read FCP
				int curFilesize = curFCP.FileSize;

				// For deletable slots, a new FCP sized exactly to the certificate is built, with
				// the ACL chosen by the card's major version, 3 or 2; any other version aborts
				// with false. If the old file could be selected it is deleted first, because
				// writeCertificateToNewFile refuses an existing file.
				if ( deletable )
				{
					FCP myFcp;
					if ( 3 == myCard.getMajorVersion() )
					{
						myFcp = myCard.createBinaryFCP( ( short )NewCert.RawData.Length, ( ushort )SBConvert.HexStringToInt( FID ), 0, LifeCycleStatus.OperationalActivated,
							InternalFileType.DataFile,
							false,
							false,
							ACL.Certificate_TCOS3 );
					}
					else if ( 2 == myCard.getMajorVersion()) // TCOS 2 workaround
					{
						myFcp = myCard.createBinaryFCP( ( short )NewCert.RawData.Length, ( ushort )SBConvert.HexStringToInt( FID ), 0, LifeCycleStatus.OperationalActivated,
							InternalFileType.DataFile,
							false,
							false,
							ACL.Certificate_TCOS2 );
					}
					else
						return false;

					if ( r.Success )
						myCard.deleteFile(); // TCOS2 workaround
					bRetVal = writeCertificateToNewFile( NewCert, myCard, AID, FID, myFcp ).Success; // operate in File Directory here

				}
				else if ( RNR.Length <= 0 )
				{
					if ( curFilesize < NewCert.RawData.Length )
						return false;
					byte[] ba = new byte[curFilesize];
					Array.Copy(NewCert.RawData,ba,NewCert.RawData.Length);
					bRetVal = myCard.writeBinaryFile( ba ).Success;
				}
				else
					bRetVal = myCard.updateRecordIntNr(RNR, NewCert.RawData).Success;

				return bRetVal;
			}
			return false;
		}

		/// <summary>
		/// Uses the same three write paths as importCertEnveloped, but does not read or compare the
		/// card's public key, so no prompt appears. It only requires the certificate to expose an
		/// encoded public key.
		/// </summary>
		public static bool importCertOnly( X509Certificate2 NewCert, libSmartCard.UI.Languages l, SmartCard myCard, string AID, string FID, string RNR, bool deletable )
		{
			if ( null == RNR )
				RNR = "";

			if ( null == NewCert )
				return false;

			CardResponse r = myCard.SelectApplicationbyAppID( AID );
			if ( !r.Success )
				return false;

			bool bOK = true;

			byte[] bCertPublicKey = null;
			if (NewCert != null && NewCert.PublicKey != null && NewCert.PublicKey.EncodedKeyValue != null && NewCert.PublicKey.EncodedKeyValue.RawData != null)
				bCertPublicKey = NewCert.PublicKey.EncodedKeyValue.RawData;

			if (bCertPublicKey == null)
				return false;

			if ( bOK )
			{
				bool bRetVal = false;
				r = myCard.SelectFilebyID( FID, eFileInfo.FileInfo_FCP );
				if ( null == r )
					return false;
				FCP curFCP = myCard.getFCPFromData(r.Response);
				if ( null == curFCP )
					return false; // can't read FCP
				int curFilesize = curFCP.FileSize;

				// The deletable path again needs major version 3 or 2, and it deletes an existing
				// file before creating a new one sized to the certificate.
				if ( deletable )
				{
					FCP myFcp;
					if ( 3 == myCard.getMajorVersion() )
					{
						myFcp = myCard.createBinaryFCP( ( short )NewCert.RawData.Length, ( ushort )SBConvert.HexStringToInt( FID ), 0, LifeCycleStatus.OperationalActivated,
							InternalFileType.DataFile,
							false,
							false,
							ACL.Certificate_TCOS3 );
					}
					else if ( 2 == myCard.getMajorVersion() ) // TCOS 2 workaround
					{
						myFcp = myCard.createBinaryFCP( ( short )NewCert.RawData.Length, ( ushort )SBConvert.HexStringToInt( FID ), 0, LifeCycleStatus.OperationalActivated,
							InternalFileType.DataFile,
							false,
							false,
							ACL.Certificate_TCOS2 );
					}
					else
						return false;

					if ( r.Success )
						myCard.deleteFile(); // TCOS2 workaround
					bRetVal = writeCertificateToNewFile( NewCert, myCard, AID, FID, myFcp ).Success; // operate in File Directory here

				}
				else if ( RNR.Length <= 0 )
				{
					if ( curFilesize < NewCert.RawData.Length )
						return false;
					byte[] ba = new byte[curFilesize];
					Array.Copy(NewCert.RawData,ba,NewCert.RawData.Length);
					bRetVal = myCard.writeBinaryFile( ba ).Success;
				}
				else
					bRetVal = myCard.updateRecordIntNr(RNR, NewCert.RawData).Success;

				return bRetVal;
			}
			return false;
		}

		/// <summary>
		/// Silent deletion with language Unknown, using the key's certificate file, record and
		/// deletable flag; no message boxes appear.
		/// </summary>
		public static bool DeleteCert( SmartCard myCard, KeyInfo k )
		{
			return DeleteCert( libSmartCard.UI.Languages.Unknown, myCard, k.Aid, k.CertificateFile, k.CertificateRecord, k.CertDeletable, true );
		}

		public static bool DeleteCert ( libSmartCard.UI.Languages l, SmartCard myCard, string AID, string FID, string RNR, bool CertDeletable )
		{
			return DeleteCert( l, myCard, AID, FID, RNR, CertDeletable, false );
		}

		/// <summary>
		/// Unless bSilent is set, German and English users confirm with OK/Cancel and then see a
		/// result message; for other languages no prompt appears and the delete goes ahead. True is
		/// returned only when deleteCertificate succeeds, and a declined confirmation returns
		/// false.
		/// </summary>
		public static bool DeleteCert ( libSmartCard.UI.Languages l, SmartCard myCard, string AID, string FID, string RNR, bool CertDeletable, bool bSilent )
		{
			bool bRet = true;
			if ( !bSilent )
			{
				if (l == libSmartCard.UI.Languages.German)
					bRet = MessageBox.Show( "Möchten Sie das Zertifikat wirklich löschen ?", "", MessageBoxButtons.OKCancel, MessageBoxIcon.Question ) == DialogResult.OK;
				else if (l == libSmartCard.UI.Languages.English)
					bRet = MessageBox.Show( "Do you really want to delete this certificate?", "", MessageBoxButtons.OKCancel, MessageBoxIcon.Question ) == DialogResult.OK;
			}
			if (bRet)
			{
				if ( deleteCertificate( myCard, AID, FID, RNR, CertDeletable ).Success )
				{
					if ( !bSilent )
					{
						if (l == libSmartCard.UI.Languages.German)
							MessageBox.Show( "Zertifikat erfolgreich geöscht !" );
						else if (l == libSmartCard.UI.Languages.English)
							MessageBox.Show( "Certificate deleted successfully!" );
					}
					return true;
				}
				else
				{
					if ( !bSilent )
					{
						if (l == libSmartCard.UI.Languages.German)
							MessageBox.Show( "Löschen des Zertifikats fehlgeschlagen !" );
						else if (l == libSmartCard.UI.Languages.English)
							MessageBox.Show( "Error deleting certificate" );
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Writes the certificate's raw DER bytes to the chosen file. For languages other than
		/// German and English the dialog gets no title or filter text. A null certificate shows no
		/// dialog at all.
		/// </summary>
		public static void saveCert( libSmartCard.UI.Languages l, X509Certificate2 myX509Cert )
		{
			SaveFileDialog dlg = new SaveFileDialog();
			if (l == libSmartCard.UI.Languages.German)
			{
				dlg.Title = "Zertifikat speichen unter";
				dlg.Filter = "Zertifikatsdatei|*.crt";
			}
			else if (l == libSmartCard.UI.Languages.English)
			{
				dlg.Title = "Save certificate as";
				dlg.Filter = "Certificate File|*.crt";
			}
			if ( null != myX509Cert && dlg.ShowDialog() == DialogResult.OK )
			{
				System.IO.File.WriteAllBytes( dlg.FileName, myX509Cert.RawData );
			}
		}

		/// <summary>
		/// Looks in the current user's personal store.
		/// </summary>
		public static bool CertInPrivateStore ( X509Certificate2 Cert )
		{
			return CertInStore(Cert, StoreLocation.CurrentUser, StoreName.My);
		}
		/// <summary>
		/// Looks in the local machine's personal store.
		/// </summary>
		public static bool CertInMachineStore( X509Certificate2 Cert)
		{
			return CertInStore(Cert, StoreLocation.LocalMachine, StoreName.My);
		}

		/// <summary>
		/// Opens the store read-only and compares each stored certificate's raw bytes with the
		/// given one, so only an identical encoding counts as present. The store is closed both
		/// when a match is found and after the loop ends without one.
		/// </summary>
		static private bool CertInStore(X509Certificate2 Cert, StoreLocation location, StoreName name)
		{
			if (Cert == null) return false;

			X509Store store = new X509Store(name, location);
			if (store == null)
				return false;

			store.Open(OpenFlags.ReadOnly);
			X509Certificate2Enumerator en = store.Certificates.GetEnumerator();
			while (en.MoveNext())
			{
				X509Certificate2 curCert = en.Current;
				if (CertHelper.equalByteArray(curCert.RawData, Cert.RawData))
				{ store.Close(); return true; }
			}
			store.Close();
			return false;
		}

	}
}
