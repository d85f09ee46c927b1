/*
 * Resolves the paths of the logo, icon, phone image and master settings files from the folders in
 * TSetupBase.Dirs, downloads the company logo from the server, and keeps a list of files to delete
 * later. Init runs in the constructor and reads TSetupBase.Dirs and TSetupBase.GeneralInfo, so
 * both must be set up first. GetLogoFile writes the decoded logo under a temporary name beside
 * CompanyLogo and then moves it into place. Its errors come back through its out parameter instead
 * of being thrown.
 */
using System;
using System.IO;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Common.Exceptions;
using Aldator.Common;

namespace Aldator.Connect.Common
{
	public class TFilesBase
	{
		#region constructor and initialization

		public TFilesBase()
			:
			base()
		{
			Init();
		}

		public void Init()
		{
			// CompanyLogo and DefaultLogo start as the same path, but only CompanyLogo can be
			// reassigned.
			m_CompanyLogo = TSetupBase.Dirs.FilesFolder + TDirectoriesBase.FileSep + "logo.jpg";
			m_DefaultLogo = TSetupBase.Dirs.FilesFolder + TDirectoriesBase.FileSep + "logo.jpg";
			m_Phone = TSetupBase.Dirs.ExeLocationFolder + TDirectoriesBase.FileSep + "phone.png";

			// Any product other than ProductConnectMobile makes Init, and therefore the
			// constructor, throw.
			if(TSetupBase.GeneralInfo.Product == EProduct.ProductConnectMobile)
			{
				m_ApplicationIcon = TSetupBase.Dirs.ExeLocationFolder + TDirectoriesBase.FileSep + "mobile.ico";
			}
			else
				throw new UnknownEnumeration(3606, TSetupBase.GeneralInfo.Product);
		}
		#endregion

		#region properties

		private string m_DefaultLogo = "";
		public string DefaultLogo
		{
			get { return m_DefaultLogo; }
		}

		private string m_CompanyLogo = "";
		public string CompanyLogo
		{
			get { return m_CompanyLogo; }
			set { m_CompanyLogo = value; }
		}

		/// <summary>
		/// Download target beside CompanyLogo, so the final Move stays within one folder.
		/// </summary>
		private String CompanyLogoTmp
		{
			get { return this.CompanyLogo + ".~tmp"; }
		}

		private string m_ApplicationIcon = "";
		public string ApplicationIcon
		{
			get { return m_ApplicationIcon; }
		}

		/// <summary>
		/// Repeats the request while the server answers busy (503). The fifth busy answer sets
		/// errorMsg and stops, so four busy answers followed by an ok still save the logo. There is
		/// no wait between attempts. Any other status ends the loop, either by saving the logo or
		/// by throwing. Each exception, from the header check, decode or file steps, becomes
		/// errorMsg.
		/// </summary>
		public void GetLogoFile(out string errorMsg)
		{
			errorMsg = "";
			try
			{
                var retryCount = 0;
                while(true)
                {
				    // Now, make a request ADMIN COMPANYLOGO
				    ServerResponseData responseData = BaseHttpFuncs.SendConnectDocumentNow(BaseHttpFuncs.CreateConnectMessage("ADMIN", "COMPANYLOGO", "", "", "", ""));
				    ConnectMessage receivedCM = responseData.GetServerResponseMatchingSentCommandList().ReturnedData;
				    if (!responseData.DidServerReturnAnything())
					    throw new AldatorBaseException(5418, "(cmResponse == null)");
                    if (responseData.ResponseData.ResponseStatus == CommunicationStatus.ServerBusy503)
                    {
                        retryCount++;
                        if (retryCount >= 5)
                        {
                            errorMsg = "Server Busy. Please try again later.";
                            break;
                        }
                    }
                    else
                    {
                        bool logoReceived = false;
                        // Check the CHeader for error OK
                        switch (receivedCM.CHeader.ResultType)
                        {
                            case Aldator.Connect.Common.ServerCommunication.ConnectMessageHeader.EResultType.error:
                                throw new Aldator.Common.Exceptions.AldatorBaseException(5420, "EResult Type = error when getting logo file: " + receivedCM.CHeader.Result);
                            case Aldator.Connect.Common.ServerCommunication.ConnectMessageHeader.EResultType.notok:
                                throw new Aldator.Common.Exceptions.AldatorBaseException(5421, "EResult Type = notok when getting logo file: " + receivedCM.CHeader.Result);
                            case Aldator.Connect.Common.ServerCommunication.ConnectMessageHeader.EResultType.ok:
                                // We should get back a CMD NODE with the Logo Base64 String
                                string strImgBase64 = receivedCM.CData.XMLData.InnerText;
                                // The strImgBase64 maybe needs padding
                                while (strImgBase64.Length % 4 > 0)
                                    strImgBase64 = strImgBase64.PadRight(strImgBase64.Length + 1, '=');
                                byte[] bytImgBase64 = Convert.FromBase64String(strImgBase64);

                                // Save the file as a temp file
                                if (System.IO.File.Exists(CompanyLogoTmp))
                                {
                                    Log.WriteLog("DeleteFile [" + CompanyLogoTmp + "]", ELogType.lgInformation);
                                    System.IO.File.Delete(CompanyLogoTmp);
                                }

                                BinaryWriter bw = new BinaryWriter(System.IO.File.OpenWrite(CompanyLogoTmp));
                                bw.Write(bytImgBase64);
                                bw.Flush();
                                bw.Close();

                                if (System.IO.File.Exists(CompanyLogoTmp))
                                {
                                    // Since the file exists now, delete the old file and rename the temp
                                    if (System.IO.File.Exists(CompanyLogo))
                                    {
                                        Log.WriteLog("DeleteFile [" + CompanyLogo + "]", ELogType.lgInformation);
                                        System.IO.File.Delete(CompanyLogo);
                                    }
                                    Log.WriteLog("RenameFile [" + CompanyLogoTmp + "->" + CompanyLogo + "]", ELogType.lgInformation);
                                    System.IO.File.Move(CompanyLogoTmp, CompanyLogo);
                                }
                                logoReceived = true;
                                break;
                            default:
                                throw new Aldator.Common.Exceptions.UnknownEnumeration(5419, receivedCM.CHeader.ResultType);
                        }
                        // Reached only for a non-busy answer. The ok case sets the flag and the
                        // other cases throw, so the loop ends here.
                        if (logoReceived)
                            break;
                    }
                }
            }
			catch(Exception e)
			{
				errorMsg = e.Message;
			}
		}

		#region DeleteFileOnExit
		public class TFileToDelete
		{
			public string FileName {get; set;}

			public TFileToDelete(string aFileName)
			{
				FileName = aFileName;
			}
		}

		public class TFileToDeleteList
			:
			System.Collections.Generic.List<TFileToDelete>
		{
			/// <summary>
			/// Each file is handled on its own, so one failure raises an alert and the rest are
			/// still tried. Entries stay in the list afterwards.
			/// </summary>
			public void DeleteFiles()
			{
				foreach(TFileToDelete fileToDelete in this)
				{
					DeleteFile(fileToDelete.FileName);
				}
			}

			private void DeleteFile(string aFileName)
			{
				try
				{
					if (System.IO.File.Exists(aFileName))
					{
						Log.WriteLog("DeleteFile [" + aFileName + "]", ELogType.lgInformation);
						System.IO.File.Delete(aFileName);
					}
					else
						Log.WriteLog("File [" + aFileName + "] already doesn't exist", ELogType.lgInformation);
				}
				catch (Exception e)
				{
					AlertHandler.SendAlert(5871, 
						"Error during deleting file [" + aFileName + "]", e, 2);
				}
			}
			
		}

		/// <summary>
		/// Created on first read of FilesToDelete.
		/// </summary>
		private TFileToDeleteList m_FilesToDelete;
		public TFileToDeleteList FilesToDelete
		{
			get
			{
				if (m_FilesToDelete == null)
					m_FilesToDelete = new TFileToDeleteList();
				return m_FilesToDelete;
			}
		}
		#endregion

		#endregion

		#region nondisp props

		/// <summary>
		/// Built from ExeLocationFolder on each read.
		/// </summary>
		public string FileMasterSettings
		{
			get { return TSetupBase.Dirs.ExeLocationFolder + TDirectoriesBase.FileSep + "MasterSettings.xml"; }
		}

		private string m_Phone = "";

		public string Phone
		{
			get { return m_Phone; }
		}

		#endregion

		/// <summary>
		/// If the file doesn't exist, send a log to let us know
		/// </summary>
		public bool Verify()
		{
			// Only CompanyLogo is checked; DefaultLogo, ApplicationIcon, Phone and the master
			// settings file are not.
			return Verify(this.CompanyLogo);
		}

		private bool Verify(String aFileName)
		{
            if (System.IO.File.Exists(aFileName))
                return true;
            else
            {
                Log.WriteLog("Missing file: [" + aFileName + "]", ELogType.lgError);
                return false;
            }
		}

	}
}
