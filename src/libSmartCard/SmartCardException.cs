/*
 * Defines an exception that carries a destination label, a critical flag, an optional card status
 * word, and the name of the method that raised it. That method name is captured by walking the
 * call stack at construction time. The static factories build the common failures with fixed
 * messages, and each one is marked critical. Only the factory for unexpected status words,
 * UnExpectedSW, sets the status word.
 */
using System;
using System.Diagnostics;

namespace libSmartCard
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class SmartCardException : Exception
	{
		//Fields
		private int statusWord;
		/// <summary>
		/// Set only by the four-argument constructor. Callers check it to tell a real status word
		/// apart from the default 0 in statusWord.
		/// </summary>
		private bool statusWordException;
		/// <summary>
		/// A label supplied by the code that throws, such as "deleteFile()". The Constructor
		/// factory prefixes it with "Constructor::".
		/// </summary>
		private string ExceptionDestination = ""; 
		private string callerMethod = "";
		/// <summary>
		/// Defaults to true. The parameterless constructor leaves the destination and caller method
		/// empty and critical set to true.
		/// </summary>
		private bool critical = true;
		//-----
		#region Constructor

		public SmartCardException() : base() 
		{
		}
		public SmartCardException(string sDestination, string sMessage) : base(sMessage)
		{
			ExceptionDestination = sDestination;
			this.callerMethod = this.getMethodName();
			critical = true;
		}
		public SmartCardException(string sDestination, string sMessage, bool bCritical) : base(sMessage)
		{
			ExceptionDestination = sDestination;
			this.callerMethod = this.getMethodName();
			critical = bCritical;
		}
		public SmartCardException(string sDestination, string sMessage, bool bCritical, int iStatusWord) : base(sMessage)
		{
			ExceptionDestination = sDestination;
			this.callerMethod = this.getMethodName();
			critical = bCritical;
			statusWordException = true;
			statusWord = iStatusWord;
		}
		
		#endregion

		#region Helper

		/// <summary>
		/// Walks the stack from the innermost frame and returns "Type.Method" for the first frame
		/// whose declaring type name is not SmartCardException. This skips the constructor and
		/// factory frames, so NotConnected raised from inside SmartCard_TCOS3.deleteFile yields
		/// "SmartCard_TCOS3.deleteFile". A stack of fewer than three frames yields "".
		/// </summary>
		private string getMethodName()
		{
			StackTrace myStack = new StackTrace();
			StackFrame[] mFrames = myStack.GetFrames();
			if (mFrames.Length < 3)
				return "";
			foreach(StackFrame mFrame in mFrames)
			{
				System.Reflection.MethodBase myMethodBase = mFrame.GetMethod();
				if (myMethodBase.DeclaringType.Name != "SmartCardException")
					return myMethodBase.DeclaringType.Name + "." + myMethodBase.Name;
			}
			return "";
		}

		#endregion
		#region Public Static Exceptions
		public static SmartCardException NotConnected(string sDestination)
		{
			return new SmartCardException(sDestination, "Not connected!", true);
		}
		
		public static SmartCardException NotImplemented(string sDestination)
		{
			return new SmartCardException(sDestination, "Not Implemented function!", true);
		}
		
		public static SmartCardException Constructor(string sDestination, string sMessage)
		{
			return new SmartCardException("Constructor::"+sDestination, sMessage, true);
		}
		
		public static SmartCardException InvalidContext(string sDestination)
		{
			return new SmartCardException(sDestination, "Invalid Card context!", true);
		}
		
		/// <summary>
		/// Uses the same message text as InvalidContext. Callers can only tell the two apart
		/// through StatusWordException and StatusWord.
		/// </summary>
		public static SmartCardException UnExpectedSW(string sDestination, int iSW)
		{
			return new SmartCardException(sDestination, "Invalid Card context!", true, iSW);
		}
		
		public static SmartCardException SelectMFFailed(string sDestination)
		{
			return new SmartCardException(sDestination, "MF selection failed!", true);
		}
		
		
		public static SmartCardException SelectAIDFailed(string sDestination, string sAID)
		{
			return new SmartCardException(sDestination, "AID selection failed: " + sAID, true);
		}
		
		public static SmartCardException SelectFIDFailed(string sDestination, string sFID)
		{
			return new SmartCardException(sDestination, "File selection failed: " + sFID, true);
		}
		
		
		public static SmartCardException MSESetFailed(string sDestination)
		{
			return new SmartCardException(sDestination, "MSE Set Kommando failed!", true);
		}
		public static SmartCardException InvalidConversion(string sDestination)
		{
			return new SmartCardException(sDestination, "Invalid parameter conversion", true);
		}
		public static SmartCardException PCSCError(string sDestination, string pcscErrorText)
		{
			return new SmartCardException(sDestination, pcscErrorText, true);
		}
		
		#endregion

		#region Properties

		/// <summary>
		/// Reads 0 unless the four-argument constructor set it; check StatusWordException first.
		/// </summary>
		public int  StatusWord
		{
			get
			{
				return this.statusWord;
			}
		}
		
		public bool Critical
		{
			get
			{
				return critical;
			}
		}

		public bool StatusWordException
		{
			get
			{
				return this.statusWordException;
			}
		}
		
		public string Destionation
		{
			get
			{
				return ExceptionDestination;
			}
		}

		public string CallerMethod
		{
			get
			{
				return this.callerMethod;
			}
		}
		

		#endregion

	}
}
