using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TorbeRel {
	/// <summary>
	/// Displays the registry at a selected point
	/// </summary>
	public class Qregistry {
		// Create a new functions object
		Functions fun = new Functions();
		
		/// <summary>
		/// Constructor. Reads information from input file "file" and saves the answer to "file"
		/// </summary>
		public Qregistry(string filename) {
			// Create an instance of StreamReader to read from a file
			StreamReader SR = new StreamReader(filename);
			
			// Read in 'opsys': "BIT32" or "otherwise"
			string opsys = SR.ReadLine();
			// hive names the root key, e.g. "@REGMACHINE"
			string hive = SR.ReadLine();
			// Read in 'howmany'
			int howmany = Convert.ToInt16(SR.ReadLine());
			// Create arrays with size 'howmany'
			string[] getlist = new string[howmany];
			string[] keyname = new string[howmany];
			string[] valuename = new string[howmany];
			
			// For each of the 'howmany'
			for (int i = 0; i < howmany; i++) {
				// Read in information for a registry key
				string st = SR.ReadLine();
				// Find the index of the delimiter "_()_"
				int split = st.IndexOf("_()_");
				// The preceding string is saved in a list keyname, whereas
				// the following string is saved in another list with valuename
				keyname[i] = st.Substring(1, split-1);
				// Each line holds a key and a value name around "_()_", with one wrapping
				// character dropped at each end. For example, "'Key_()_Val'" (length 12, split 4)
				// gives "Key" and "Val".
				valuename[i] = st.Substring(split+4,st.Length-split-5);
				
				/*
				 try, get registry information at the point specified by 'hive' and 'keyname'
				 if not found, getlist[i] is set to "_()_2"
				*/
                try {
				    // Get registry key string
				    if (opsys == "BIT32") {
					    getlist[i] = RegistryWOW6432.GetRegKey32(hive, keyname[i], valuename[i]);
				    } else {
					    // Get registry key string
					    getlist[i] = RegistryWOW6432.GetRegKey64(hive, keyname[i], valuename[i]);
				    }
				    if (getlist[i] == null) {
					    // Handle no key
					    getlist[i] = "_()_2";
                    }
                } catch (System.Exception){
                    // "_()_2" is the reply for a missing, unreadable or non-string value. Failures
                    // still take their line, so the output stays one line per request in input
                    // order.
                    getlist[i] = "_()_2";
                }
			}
			// Close the StreamReader
			SR.Close();
			
			// Create an instance of StreamWriter to write to a file
			StreamWriter SW = new StreamWriter(filename);
			//With StreamWriter
			for (int i = 0; i < howmany; i++) {
				// Write information saved in getlist to output file
				SW.WriteLine(fun.handleQuotes(getlist[i]));
			}
			// Close StreamWriter
			SW.Close();
		}
	}
	
	public static class RegistryWOW6432	{
		
	    [DllImport("Advapi32.dll")] 
		static extern uint RegOpenKeyEx(UIntPtr hKey, 
			string lpSubKey, uint ulOptions, int 
			samDesired,out UIntPtr phkResult);
	    
	    
	    [DllImport("Advapi32.dll")] 
		static extern uint RegCloseKey(UIntPtr hKey); 
		
	    [DllImport("Advapi32.dll")] 
		static extern int RegQueryValueEx(UIntPtr hKey, 
			string lpValueName, int lpReserved, 
			ref uint lpType, System.Text.StringBuilder 
			lpData, ref uint lpcbData); 
	    
		
		public static string GetRegKey64(string handle,string inKeyName,string inPropertyName) {
			return GetRegKey(handle,inKeyName,RegSAM.WOW64_64Key,inPropertyName); 
	    }
		
		public static string GetRegKey32(string handle, string inKeyName,string inPropertyName) { 
			return GetRegKey(handle,inKeyName, RegSAM.WOW64_32Key,inPropertyName); 
	    } 
		
		static string GetRegKey(string handle, string inKeyName, RegSAM in32or64key, string inPropertyName) { 
	
		    UIntPtr hKey = UIntPtr.Zero; 
		    try 
		    { 
				// The WOW64 flag picks the 32-bit or 64-bit registry view regardless of this
				// process's bitness, and only query access is requested.
				uint lRes = RegOpenKeyEx(ConvertToHive(handle),inKeyName,0,(int)RegSAM.QueryValue |(int)in32or64key, out hKey);
		        if (lRes != 0) 
		        { 
		            // error 
		            // accessing registry (perhaps missing permissions) 
					// set registry string to NULL
					return null;
		        }
                uint pType = 0; // value type
                // pcbData is in bytes and is updated by the call. With the default ANSI
                // marshalling one character is one byte, so it matches the 1024-character buffer.
                // REG_EXPAND_SZ values come back unexpanded.
                uint pcbData = 1024;  // I've made this BIG to simplify string building
                System.Text.StringBuilder pvData = new System.Text.StringBuilder(1024); //pvData is a string "buffer"
                if (RegQueryValueEx(hKey, inPropertyName, 0, ref pType, pvData, ref pcbData) != 0 || (pType != 1 && pType != 2)) // This function takes the varname investigated, and a string buffer for the output
                    return null; // no such value, too long for the buffer, or not a string (REG_SZ 1, REG_EXPAND_SZ 2)
		        return pvData.ToString(); //Convert the string buffer to a C# string. The length refers to amount of chars in the buffer
		    } 
		    finally 
		    { 
		        // The key is closed only if it was opened, including after an early return.
		        if (hKey != UIntPtr.Zero) 
		            RegCloseKey(hKey);// Closes the key
		    } 
		} 
		
		static private UIntPtr ConvertToHive(string handle) {
			// These are the predefined Windows root key handles.
			var oLocalMachine	= new UIntPtr(0x80000002u);	// HKLM
			var oCurrentUser	= new UIntPtr(0x80000001);	// HKCU
			var oClassesRoot	= new UIntPtr(0x80000000u);	//	HKCR
			var oUsers			= new UIntPtr(0x80000003);	// HKU
			var oCurrentConfig	= new UIntPtr(0x80000005);	// HKCC
			if (handle == "@REGMACHINE") {
				// HKEY_LOCAL_MACHINE: HKLM
				return oLocalMachine;
			} else if (handle == "@REGCLASSES") {
				// HKEY_CLASSES_ROOT: HKCR
				return oClassesRoot;
			} else if (handle == "@REGUSERS") {
				// HKEY_USERS: HKU
				return oUsers;
			} else if (handle == "@REGCURRENT") {
				// HKEY_CURRENT_USER: HKCU
				return oCurrentUser;
			} else if (handle == "@REGCONFIG") {
				// HKEY_CURRENT_CONFIG: HKCC
				return oCurrentConfig;
			} else {
				// Unrecognised hive names fall back to HKEY_LOCAL_MACHINE.
				return oLocalMachine;
			}
		}
	
		//Here I declared my keys. I could have used Chars for this declaration, but chose not to.
		enum RegSAM
	    {
	         QueryValue = 0x0001,
	         SetValue = 0x0002,
	         CreateSubKey = 0x0004,
	         EnumerateSubKeys = 0x0008,
	         Notify = 0x0010,
	         CreateLink = 0x0020,
	         WOW64_32Key = 0x0200,
	         WOW64_64Key = 0x0100,
	         WOW64_Res = 0x0300,
	         Read = 0x00020019,
	         Write = 0x00020006,
	         Execute = 0x00020019,
	         AllAccess = 0x000f003f
	    }
	
	}
}
