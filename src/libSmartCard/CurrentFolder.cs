/*
 * Tracks a folder path in a fixed array of 128 name slots that fills from index 0. The first null
 * slot marks the end of the path. FolderDown writes at index Depth, and FolderUp clears the last
 * filled slot. Depth, Current and Path are recomputed by scanning the array on every call.
 */
namespace libSmartCard
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class CurrentFolder
	{
		#region variables

		/// <summary>
		/// Slots 0 to Depth-1 hold folder names and all later slots are null. Calling
		/// FolderDown(null) leaves the depth unchanged.
		/// </summary>
		private string[] FolderPath;
		
		private string currentFile;
		public string CurrentFile
		{
			get
			{
				return this.currentFile;
			}
			set
			{
				this.currentFile = value;
			}
		}

		#endregion variables
		
		#region constructor

		public CurrentFolder()
		{
			FolderPath = new string[128];
			CurrentFile = "";
		}
		
		#endregion constructor

		#region properties

		public int Depth
		{
			get
			{
				int i=0;
				// Stops at the first null or at 128. When all 128 slots are full, the next
				// FolderDown writes to index 128 and throws IndexOutOfRangeException.
				while((i < 128) && (FolderPath[i] != null))
					i++;
				
				return i;
			}
			
		}

		public bool EmptyPath
		{
			get
			{
				return (this.Depth == 0) ? true : false;
			}
			
		}

		public string Current
		{
			get
			{
				if(this.EmptyPath)
					return "";
				
				return this.FolderPath[Depth-1];
			}
			
		}
		
		public string Path
		{
			get
			{
				string tmpPath = "";
				int i = 0;
				// Every name is followed by a backslash. For example, after FolderDown("A") and
				// FolderDown("B"), Path is "A\B\"; on an empty path it is "".
				while((i < 128) && (FolderPath[i] != null))
					tmpPath += FolderPath[i++] +"\\";
				
				return tmpPath;
			}
		}


		#endregion properties

		#region method

		public void FolderDown(string sFolder)
		{
			FolderPath[Depth] = sFolder;
		}

		public void FolderUp()
		{
			if(this.Depth == 0)
				return;
			
			FolderPath[this.Depth-1] = null;
		}

		#endregion method
	}
}
