/*
 * Holds one backup configuration: source folders with their file-type filters, the encryption key
 * and agent id, the server login, schedule, throttle and transfer options. Server, proxy and
 * customer id come in a primary and a secondary set. SetUsePrimarySettings chooses which set is
 * active. The get-prefixed properties read and write the active set, while the ...Primary and
 * ...Secondary properties always reach one fixed set. The copy constructor duplicates every field,
 * including the active-set choice.
 */
using System;

// ReSharper disable once CheckNamespace
namespace BackupAgent
{
	public class Settings
	{
		// Make sure when adding new attributes to duplicate in copy constructor
		// and in SaveSettings in BackupAgent.cs
		private string configName;
		private int configVersion;
		private bool configLocked;

		// ReSharper disable once InconsistentNaming
		public string UNCPathCopyKey;
		/// <summary>
		/// May be null. SourceDirLength and SetSourceDir check for that, and GetSourceDir does not.
		/// </summary>
		private string[] sourceDir;
		private FileTypesSelection[] fileTypes;
		private string encryptKey;
		private string agentId;

		public string FtpServer, ftpServerSecondary;
		private string ftpUser;
		private string ftpPassword;
		private int frequency;

		public bool UseProxy;
		public string ProxyType, ProxyHost, ProxyPort, ProxyUsername, ProxyPassword;
		public bool useProxySecondary;
		public string proxyTypeSecondary, proxyHostSecondary, proxyPortSecondary, proxyUsernameSecondary, proxyPasswordSecondary;

		/// <summary>
		/// True by default, so a new Settings uses the primary server, proxy and customer id until
		/// SetUsePrimarySettings chooses otherwise.
		/// </summary>
		private bool usePrimarySettings = true;

		private string sshEmailAddress;
		private TransferMethod transferMethod;
		private bool bridged;

		public int CustomerID, customerIDSecondary;

		private int throttle;
		private bool restricted;
		private bool locked;

		public enum TransferMethod
		{
			DeltaBlocking,
			FileUpload
		}


		// Empty string if out of bounds
		public string GetSourceDir(int index)
		{
			// Only the upper bound is checked. A negative index still throws
			// IndexOutOfRangeException from the array access.
			if (index >= sourceDir.Length)
			{
				return "";
			}
			return sourceDir[index];
		}

		public int SourceDirLength()
		{
			if (sourceDir == null)
			{
				return 0;
			}
			return sourceDir.Length;
		}

		/// <summary>
		/// Grows the file-type array to seven entries and leaves longer arrays as they are.
		/// Example: with 4 entries, slots 4..6 are added and filled with fresh defaults.
		/// </summary>
		public void resizeFileTypes()
		{
			var orig = fileTypes.Length;
			if (orig < 7)
			{
				Array.Resize(ref fileTypes, 7);
				// Only the added slots are initialised. Each new slot gets office documents on,
				// every other category off, and definedInd 0, meaning no custom types.
				for (int x = orig; x < fileTypes.Length; x++)
				{
					fileTypes[x] = new FileTypesSelection();
					fileTypes[x].officeDocuments = true;
					fileTypes[x].pictures = false;
					fileTypes[x].music = false;
					fileTypes[x].accounting = false;
					fileTypes[x].sourceCode = false;
					fileTypes[x].compiledCode = false;
					fileTypes[x].all = false;
					fileTypes[x].definedInd = 0;
					fileTypes[x].all = false;
				}
			}
		}

		#region Get and set

		public string[] SourceDir
		{
			get { return sourceDir; }
			set { sourceDir = value; }
		}

		public FileTypesSelection[] FileTypes
		{
			get { return fileTypes; }
			set { fileTypes = value; }
		}

		public int Frequency
		{
			get { return frequency; }
			set { frequency = value; }
		}

		public string EncryptKey
		{
			get { return encryptKey; }
			set { encryptKey = value; }
		}

		public string AgentId
		{
			get { return agentId; }
			set { agentId = value; }
		}

		/// <summary>
		/// Resolved on each access from usePrimarySettings, so the same property can reach a
		/// different server after SetUsePrimarySettings is called.
		/// </summary>
		public string getFtpServer
		{
			get { return usePrimarySettings ? FtpServer : ftpServerSecondary; }
			set { if (usePrimarySettings) { FtpServer = value; } else { ftpServerSecondary = value; } }
		}

		public string FtpServerPrimary
		{
			get { return FtpServer; }
			set { FtpServer = value; }
		}

		public string FtpServerSecondary
		{
			get { return ftpServerSecondary; }
			set { ftpServerSecondary = value; }
		}

		public string FtpUser
		{
			get { return ftpUser; }
			set { ftpUser = value; }
		}

		public string FtpPassword
		{
			get { return ftpPassword; }
			set { ftpPassword = value; }
		}

		public bool getUseProxy
		{
			get { return usePrimarySettings ? UseProxy : useProxySecondary; }
			set { if (usePrimarySettings) { UseProxy = value; } else { useProxySecondary = value; } }
		}

		public string getProxyType
		{
			get { return usePrimarySettings ? ProxyType : proxyTypeSecondary; }
			set { if (usePrimarySettings) { ProxyType = value; } else { proxyTypeSecondary = value; } }
		}

		public string getProxyHost
		{
			get { return usePrimarySettings ? ProxyHost : proxyHostSecondary; }
			set { if (usePrimarySettings) { ProxyHost = value; } else { proxyHostSecondary = value; } }
		}

		public string getProxyPort
		{
			get { return usePrimarySettings ? ProxyPort : proxyPortSecondary; }
			set { if (usePrimarySettings) { ProxyPort = value; } else { proxyPortSecondary = value; } }
		}

		public string getProxyUsername
		{
			get { return usePrimarySettings ? ProxyUsername : proxyUsernameSecondary; }
			set { if (usePrimarySettings) { ProxyUsername = value; } else { proxyUsernameSecondary = value; } }
		}

		public string getProxyPassword
		{
			get { return usePrimarySettings ? ProxyPassword : proxyPasswordSecondary; }
			set { if (usePrimarySettings) { ProxyPassword = value; } else { proxyPasswordSecondary = value; } }
		}

		public bool UseProxyPrimary
		{
			get { return UseProxy; }
			set { UseProxy = value; }
		}

		public string ProxyTypePrimary
		{
			get { return ProxyType; }
			set { ProxyType = value; }
		}

		public string ProxyHostPrimary
		{
			get { return ProxyHost; }
			set { ProxyHost = value; }
		}

		public string ProxyPortPrimary
		{
			get { return ProxyPort; }
			set { ProxyPort = value; }
		}

		public string ProxyUsernamePrimary
		{
			get { return ProxyUsername; }
			set { ProxyUsername = value; }
		}

		public string ProxyPasswordPrimary
		{
			get { return ProxyPassword; }
			set { ProxyPassword = value; }
		}

		public bool UseProxySecondary
		{
			get { return useProxySecondary; }
			set { useProxySecondary = value; }
		}

		public string ProxyTypeSecondary
		{
			get { return proxyTypeSecondary; }
			set { proxyTypeSecondary = value; }
		}

		public string ProxyHostSecondary
		{
			get { return proxyHostSecondary; }
			set { proxyHostSecondary = value; }
		}

		public string ProxyPortSecondary
		{
			get { return proxyPortSecondary; }
			set { proxyPortSecondary = value; }
		}

		public string ProxyUsernameSecondary
		{
			get { return proxyUsernameSecondary; }
			set { proxyUsernameSecondary = value; }
		}

		public string ProxyPasswordSecondary
		{
			get { return proxyPasswordSecondary; }
			set { proxyPasswordSecondary = value; }
		}

		public bool Bridged
		{
			get { return bridged; }
			set { bridged = value; }
		}

		public int getCustomerID
		{
			get { return usePrimarySettings ? CustomerID : customerIDSecondary; }
			set { if (usePrimarySettings) { CustomerID = value; } else { customerIDSecondary = value; } }
		}

		public int CustomerIDPrimary
		{
			get { return CustomerID; }
			set { CustomerID = value; }
		}

		public int CustomerIDSecondary
		{
			get { return customerIDSecondary; }
			set { customerIDSecondary = value; }
		}

		public int Throttle
		{
			get { return throttle; }
			set { throttle = value; }
		}

		public TransferMethod TranMethod
		{
			get { return transferMethod; }
			set { transferMethod = value; }
		}

		public bool Restricted
		{
			get { return restricted; }
			set { restricted = value; }
		}

		public bool LockedFiles
		{
			get { return locked; }
			set { locked = value; }
		}

		public string SshEmailAddress
		{
			get { return sshEmailAddress; }
			set { sshEmailAddress = value; }
		}

		public int ConfigVersion
		{
			get { return configVersion; }
			set
			{
				// Zero or negative values are stored as 1. For example, 0 and -3 both become 1,
				// and 5 stays 5.
				if (value > 0)
				{
					configVersion = value;
				}
				else
				{
					configVersion = 1;
				}
			}
		}

		public bool ConfigLocked
		{
			get { return configLocked; }
			set { configLocked = value; }
		}

		public string ConfigName
		{
			get { return configName; }
			set { configName = value; }
		}

		/// <summary>
		/// An out-of-range index or a null array is ignored silently rather than raising an error.
		/// </summary>
		public void SetSourceDir(int index, string val)
		{
			if (sourceDir == null)
			{
				return;
			}
			if (index >= sourceDir.Length)
			{
				return;
			}
			sourceDir[index] = val;
		}

		/// <summary>
		/// A request for the secondary set is turned down in two cases, and then the primary stays
		/// active. Example: usePrimary false with ftpServerSecondary "" keeps primary. With a
		/// secondary server set, bridged true and CustomerIDSecondary 0, it also keeps primary. A
		/// request for primary always succeeds.
		/// </summary>
		public void SetUsePrimarySettings(bool usePrimary)
		{
			if (!usePrimary && (ftpServerSecondary == null || ftpServerSecondary == ""))
			{
				// No secondary server set up - use primary
				usePrimarySettings = true;
				return;
			}

			// The id check applies only when bridged. A non-bridged secondary account is accepted
			// whatever its customer id.
			if (!usePrimary && bridged && CustomerIDSecondary < 1)
			{
				// Bridged with no CustomerId for the secondary account - use primary
				usePrimarySettings = true;
				return;
			}
			usePrimarySettings = usePrimary;
		}

		#endregion

		public Settings()
		{
		}

		// Copy constructor
		public Settings(Settings s)
		{
			// The new array is as long as the source's, and zero long when the source array is
			// null. Each element is copied through the checked accessors.
			sourceDir = new string[s.SourceDirLength()];
			for (int i = 0; i < s.SourceDirLength(); i++)
			{
				SetSourceDir(i, s.GetSourceDir(i));
			}
			// The target array is sized by Util.numDirs, but the loop walks the source's length
			// and copies each filter into a fresh FileTypesSelection.
			FileTypes = new FileTypesSelection[Util.numDirs];
			for (int i = 0; i < s.FileTypes.Length; i++)
			{
				FileTypes[i] = new FileTypesSelection();
				FileTypes[i].officeDocuments = s.FileTypes[i].officeDocuments;
				FileTypes[i].pictures = s.FileTypes[i].pictures;
				FileTypes[i].music = s.FileTypes[i].music;
				FileTypes[i].accounting = s.FileTypes[i].accounting;
				FileTypes[i].sourceCode = s.FileTypes[i].sourceCode;
				FileTypes[i].compiledCode = s.FileTypes[i].compiledCode;
				FileTypes[i].all = s.FileTypes[i].all;
				FileTypes[i].definedInd = s.FileTypes[i].definedInd;
				// The custom extension list is copied element by element only when definedInd is
				// above zero. Otherwise defined keeps whatever the new FileTypesSelection starts
				// with.
				if (s.FileTypes[i].definedInd > 0)
				{
					FileTypes[i].defined = new string[s.FileTypes[i].defined.Length];
					for (int j = 0; j < s.FileTypes[i].defined.Length; j++)
					{
						FileTypes[i].defined[j] = s.FileTypes[i].defined[j];
					}
				}
			}

			EncryptKey = s.EncryptKey;
			AgentId = s.AgentId;

			FtpServer = s.FtpServerPrimary;
			ftpServerSecondary = s.FtpServerSecondary;
			FtpUser = s.FtpUser;
			FtpPassword = s.FtpPassword;

			Frequency = s.Frequency;

			UseProxy = s.UseProxy;
			ProxyType = s.ProxyType;
			ProxyHost = s.ProxyHost;
			ProxyPort = s.ProxyPort;
			ProxyUsername = s.ProxyUsername;
			ProxyPassword = s.ProxyPassword;

			useProxySecondary = s.useProxySecondary;
			proxyTypeSecondary = s.proxyTypeSecondary;
			proxyHostSecondary = s.proxyHostSecondary;
			proxyPortSecondary = s.proxyPortSecondary;
			proxyUsernameSecondary = s.proxyUsernameSecondary;
			proxyPasswordSecondary = s.proxyPasswordSecondary;
			// The active-set choice is copied as a raw field, so the copy reads the same primary
			// or secondary values as the source without repeating SetUsePrimarySettings' checks.
			usePrimarySettings = s.usePrimarySettings;

			transferMethod = s.transferMethod;
			bridged = s.bridged;

			CustomerID = s.CustomerIDPrimary;
			customerIDSecondary = s.CustomerIDSecondary;

			throttle = s.throttle;
			restricted = s.restricted;
			locked = s.locked;

			sshEmailAddress = s.sshEmailAddress;

			configName = s.configName;
			// Assigned straight to the field, so the ConfigVersion clamp to at least 1 is skipped.
			// A source value of 0 stays 0 in the copy.
			configVersion = s.configVersion;
			configLocked = s.configLocked;
			UNCPathCopyKey = s.UNCPathCopyKey;
		}
	}
}
