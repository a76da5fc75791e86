/*
 * Defines application identifiers as hex string constants and card type display names, and maps an
 * identifier to a readable application name. The lookup tries the Standards table first and then
 * Additionals, and returns the Name of the first entry whose AID matches exactly. If no entry
 * matches, it returns an empty string. Only the identifiers placed in one of the two tables can be
 * resolved.
 */
using System;

namespace libSmartCard
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public static class AppIDs
	{
		#region Application IDs

		/// <summary>
		/// Identifiers are written as uppercase hex text with no separators. The lookup compares
		/// strings with ==, so lowercase or spaced hex finds no match.
		/// </summary>
		public const string PKCS11Data = "D2760000030E01";
		public const string MSCP = "4D534350";
		public const string MSCP11 = "4D5343502056312E31";
		public const string External = "D2760001050002";
		public const string OTP = "4F564944";
		public const string Zutritt = "D2760000030302";
		public const string Glaz = "D2760000030202";
		public const string SigG = "D27600006601";
		public const string NetKey = "D2760000030102";
		public const string TCKey = "D2760000030C01";
		public const string ExtKey = "D2760000030D01";
		public const string HBA = "D27600014601";
		public const string NewPrinter = "53534F4F4641";
		public const string VSNfD = "D2760000031201";
		public const string PKCS15 = "A000000063504B43532D3135";
		public const string HPA = "D27600014602";
		public const string CIAQES = "E828BD080FD27600006601";
		public const string ESIGN = "A000000167455349474E";
		public const string CIAESIGN = "E828BD080FA000000167455349474E";
		public const string Auto = "D27600014603";

		#endregion

		#region Card Type Names

		/// <summary>
		/// Display names for card types. getCardType in SmartCard_TCOS3 returns some of these after
		/// matching the names of the applications found on the card.
		/// </summary>
		public const string Netkey2T = "Netkey 2000";
		public const string E4NetKey = "E4 NetKey";
		public const string E4NetKeyV2 = "E4 NetKey V2";
		public const string NetKey30 = "NetKey 3.0";
		public const string IDKey1 = "IDKey 1.0";
		public const string IDLM4 = "TCOS 4 IDLM";
		public const string SignatureCard = "Signature Card 2.0";
		public const string G2HBA = "Heilberufsausweis G2";
		public const string HBA_eArzt = "elektronischer Arztausweis";
		public const string HBA_ePsycho = "elektronischer Psychotherapeutenausweis";
		public const string HBA_eZahnarzt = "elektronischer Zahnarztausweis";
		public const string SMC_ZahnPraxis = "Kassenzahnärztliche Bundesvereinigung Praxisausweis";
		public const string SMC_DKTIG = "Institutionskarte";
		public const string SMC_Praxis = "Kassenärztliche Bundesvereingung Praxisausweis";
		public const string SMC_Test = "SMC-B Testkarte";

		#endregion

		#region Lookup

		/// <summary>
		/// Uses exact, case-sensitive string equality, so a null or unknown AID falls through both
		/// loops and returns "". For example, getAppNamebyAID(NetKey) returns "NetKey", but
		/// getAppNamebyAID(HBA) returns "" because HBA is in neither table.
		/// </summary>
		public static string getAppNamebyAID(string AID)
		{
			foreach (Applications myAppl in Standards)
			{
				if (myAppl.AID == AID)
					return myAppl.Name;
			}
			foreach (Applications myAppl in Additionals)
			{
				if (myAppl.AID == AID)
					return myAppl.Name;
			}
			return "";
		}

		/// <summary>
		/// Lists the same three identifiers as Additionals, as plain strings. When an entry is
		/// added to or removed from Additionals, this array should change with it.
		/// </summary>
		public static string[] Additional = new string[] { PKCS11Data, MSCP, External };

		public static Applications[] Additionals = new Applications[]
		{
			new Applications(PKCS11Data, "PKCS11 Data"),
			new Applications(MSCP, "MSCP"),
			new Applications(External, "External Key")
		};

		/// <summary>
		/// Searched before Additionals. Holds six of the identifier constants; every other constant
		/// resolves to "".
		/// </summary>
		public static Applications[] Standards = new Applications[]
		{
			new Applications(Zutritt, "Zutritt"),
			new Applications(OTP, "OneTimePass"),
			new Applications(SigG, "SigG"),
			new Applications(NetKey, "NetKey"),
			new Applications(TCKey, "TCKey"),
			new Applications(ExtKey, "ExternalKey")
		};

		#endregion
	}
}
