/*
 * Saves, packs, encrypts, signs and reopens project data held by an ITbDataContext. The save paths
 * let the context save itself, then compress a folder into the project file with PmZipUtils on a
 * background task while a modal LoadingPage blocks the caller. The task closes that page, which
 * lets ShowDialog return before the method reads task.Result. Every wait page is held in the
 * shared static Tip property. SaveTbFile wraps a packed file in a FileDoc with a CA-encrypted
 * random key and a signature, and OpenTbFile checks the signature and decrypts by file status into
 * the temp folder, then unpacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using PMSCommonApi.CA;
using PMSExtensions.Crypto.Hash;
using PMZip;
using ServiceContract.drarolia;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.Public;
using ServiceContract.drarolia.tb;
using ServiceContract.drarolia.zb;
using WPF.PMSUI.WaitControl;

namespace IxraDor
{
	internal static class TbDataContextHelper
	{
		/// <summary>
		/// Shared by every method that shows a wait page; the task and its faulted continuation
		/// read it when they run, so they close whichever page was created most recently.
		/// </summary>
		private static LoadingPage Tip { get; set; }

		public static bool SaveProject(ITbDataContext tbDataContext)
		{
			if (tbDataContext == null)
			{
				BundleActivator.Log.Error("tbDataContext is null");
				return false;
			}
			// A name ending in ExtTbprj gets ExtTbprjEx appended rather than replacing it; other
			// names are left as they are.
			string extension = Path.GetExtension(tbDataContext.SaveProjectName);
			if (extension != null && extension.Equals(PmsConsts.ExtTbprj))
			{
				tbDataContext.SaveProjectName += PmsConsts.ExtTbprjEx;
			}
			// Save runs before any compression, and a false result skips both the archive step and
			// the wait page.
			bool saved = tbDataContext.Save();
			bool result;
			if (!saved)
			{
				BundleActivator.Log.Error("save error");
				result = false;
			}
			else
			{
				// Makes sure the target folder exists before the archive is written;
				// GetDirectoryName returns null for a root path, in which case nothing is created.
				if (!Directory.Exists(Path.GetFullPath(tbDataContext.SaveProjectName)))
				{
					string directoryName = Path.GetDirectoryName(tbDataContext.SaveProjectName);
					if (directoryName != null)
					{
						Directory.CreateDirectory(directoryName);
					}
				}
				// The page is owned by the active workbench if it is a Window, and its progress is
				// reset to zero before the task starts.
				TbDataContextHelper.Tip = new LoadingPage(TbDataContextHelper.GetActiveWind(), false);
				LoadingPage startTip = TbDataContextHelper.Tip;
				if (startTip != null)
				{
					startTip.SetProgress(0.0, "");
				}
				// Built but not started, so the continuation can be attached first. An archive
				// under 10 KB counts as failure, e.g. 9000 bytes gives 9000 / 1024 = 8 and fails.
				// The page is closed on both paths so ShowDialog can return.
				Task<bool> task = new Task<bool>(delegate()
				{
					bool zipped = PmZipUtils.Zip7Z(tbDataContext.TemporaryPath, tbDataContext.SaveProjectName, "", 0);
					FileInfo fileInfo = new FileInfo(tbDataContext.SaveProjectName);
					long sizeKb = fileInfo.Length / 1024L;
					if (!zipped || sizeKb < 10L)
					{
						BundleActivator.Log.Error("压缩文件失败!");
						LoadingPage failTip = TbDataContextHelper.Tip;
						if (failTip != null)
						{
							failTip.Close();
						}
						return false;
					}
					LoadingPage doneTip = TbDataContextHelper.Tip;
					if (doneTip != null)
					{
						doneTip.Close();
					}
					return true;
				});
				// If the task throws, for example when FileInfo.Length finds no file, this closes
				// the page so ShowDialog returns; task.Result then rethrows the fault as an
				// AggregateException.
				task.ContinueWith(t => { if (t.IsFaulted) TbDataContextHelper.Tip?.Close(); });
				task.Start();
				LoadingPage dialogTip = TbDataContextHelper.Tip;
				if (dialogTip != null)
				{
					// Blocks this thread until the task closes the page, so task.Result below is
					// read only after the archive step has ended.
					dialogTip.ShowDialog("正在保存文件,请稍候...");
				}
				result = task.Result;
			}
			return result;
		}

		private static Window GetActiveWind()
		{
			return PlatFormHelper.GetActiveWorkBench(BundleActivator.BundleContext) as Window;
		}

		/// <summary>
		/// Sets FileHash to a lowercase, hyphen-free SHA-256 for each attachment whose Value names
		/// an existing file under BuildPath. Attachments with an empty Value or no file keep their
		/// old hash. Items are processed in parallel, and each touches only its own attachment.
		/// </summary>
		private static void ComputeAttachmentFileHash(ITbDataContext dataContext)
		{
			if (dataContext == null)
			{
				return;
			}
			Configuration configuration = dataContext.BulidConfiguration;
			if (configuration == null)
			{
				return;
			}
			IEnumerable<Attachment> attachmentList = configuration.Attachments.AttachmentList;
			attachmentList.AsParallel<Attachment>().ForAll(delegate(Attachment attachment)
			{
				if (string.IsNullOrEmpty(attachment.Value))
				{
					return;
				}
				string file = Path.Combine(dataContext.BuildPath, attachment.Value);
				if (!File.Exists(file))
				{
					return;
				}
				attachment.FileHash = Sha2.Sha256NoHyphenLower(file);
			});
		}

		/// <summary>
		/// Same flow as SaveProject, but it uses FileName and BuildPath, computes attachment hashes
		/// before Save runs, and passes 3 instead of 0 as the last Zip7Z argument.
		/// </summary>
		public static bool SaveProjectUseBuild(ITbDataContext tbDataContext)
		{
			if (tbDataContext == null)
			{
				BundleActivator.Log.Error("tbDataContext is null");
				return false;
			}
			string extension = Path.GetExtension(tbDataContext.FileName);
			if (extension != null && extension.Equals(PmsConsts.ExtTbprj))
			{
				tbDataContext.FileName += PmsConsts.ExtTbprjEx;
			}
			TbDataContextHelper.ComputeAttachmentFileHash(tbDataContext);
			bool saved = tbDataContext.Save();
			bool result;
			if (!saved)
			{
				BundleActivator.Log.Error("save error");
				result = false;
			}
			else
			{
				if (!Directory.Exists(Path.GetFullPath(tbDataContext.FileName)))
				{
					string directoryName = Path.GetDirectoryName(tbDataContext.FileName);
					if (directoryName != null)
					{
						Directory.CreateDirectory(directoryName);
					}
				}
				TbDataContextHelper.Tip = new LoadingPage(TbDataContextHelper.GetActiveWind(), false);
				LoadingPage startTip = TbDataContextHelper.Tip;
				if (startTip != null)
				{
					startTip.SetProgress(0.0, "");
				}
				Task<bool> task = new Task<bool>(delegate()
				{
					bool zipped = PmZipUtils.Zip7Z(tbDataContext.BuildPath, tbDataContext.FileName, "", 3);
					FileInfo fileInfo = new FileInfo(tbDataContext.FileName);
					long sizeKb = fileInfo.Length / 1024L;
					if (!zipped || sizeKb < 10L)
					{
						BundleActivator.Log.Error("压缩文件失败!");
						LoadingPage failProgressTip = TbDataContextHelper.Tip;
						if (failProgressTip != null)
						{
							failProgressTip.SetProgress(0.0, "");
						}
						LoadingPage failCloseTip = TbDataContextHelper.Tip;
						if (failCloseTip != null)
						{
							failCloseTip.Close();
						}
						return false;
					}
					LoadingPage doneProgressTip = TbDataContextHelper.Tip;
					if (doneProgressTip != null)
					{
						doneProgressTip.SetProgress(0.0, "");
					}
					LoadingPage doneCloseTip = TbDataContextHelper.Tip;
					if (doneCloseTip != null)
					{
						doneCloseTip.Close();
					}
					return true;
				});
				task.ContinueWith(t => { if (t.IsFaulted) TbDataContextHelper.Tip?.Close(); });
				task.Start();
				LoadingPage dialogTip = TbDataContextHelper.Tip;
				if (dialogTip != null)
				{
					dialogTip.ShowDialog("正在保存文件,请稍候...");
				}
				result = task.Result;
			}
			return result;
		}

		/// <summary>
		/// The CA service must initialise and select a certificate, otherwise the method returns
		/// false without showing a page. Signed statuses need a non-blank SignData that verifies
		/// against FileMd5. Encrypted statuses need EncryptData decrypted into the key. Any other
		/// status passes an empty key to DescryptFile, which writes into zipfile.
		/// </summary>
		private static bool CheckDecryptFileState(BidFileInfor bidInfo, ICaService caSvr, string zipfile)
		{
			string fileCryptType = bidInfo.FileCryptType;
			string strSign = bidInfo.SignData;
			string enCoder = bidInfo.EncryptData;
			TbDataContextHelper.Log.Info(string.Concat(new string[]
			{
				"caToken:",
				fileCryptType,
				" strSign:",
				strSign,
				" enCoder:",
				enCoder
			}));
			bool result;
			try
			{
				if (!caSvr.Init() || !caSvr.SelectCaCert())
				{
					BundleActivator.Log.Error("CA锁未找到!");
					result = false;
				}
				else
				{
					TbDataContextHelper.Tip = new LoadingPage(TbDataContextHelper.GetActiveWind(), false);
					LoadingPage startTip = TbDataContextHelper.Tip;
					if (startTip != null)
					{
						startTip.SetProgress(0.0, "");
					}
					Task<bool> task = new Task<bool>(delegate()
					{
						string decryptKey = "";
						if ((bidInfo.FileStatus == FileStatus.fs_bid_encryption_and_sign || bidInfo.FileStatus == FileStatus.fs_single_qualified_pkg_and_sign) && (string.IsNullOrWhiteSpace(strSign) || !caSvr.VerifyString(bidInfo.FileMd5, strSign)))
						{
							BundleActivator.Log.Error("签名验证失败!");
							TbDataContextHelper.Tip.Close();
							return false;
						}
						if ((bidInfo.FileStatus == FileStatus.fs_bid_encryption || bidInfo.FileStatus == FileStatus.fs_bid_encryption_and_sign || bidInfo.FileStatus == FileStatus.fs_single_qualified_pkg_and_sign) && !caSvr.DecryptString(enCoder, out decryptKey))
						{
							BundleActivator.Log.Error("解密失败encoder=" + enCoder + "!");
							TbDataContextHelper.Tip.Close();
							return false;
						}
						bool decryptedFile = FileDoc.DescryptFile(bidInfo.FileName, decryptKey, zipfile);
						if (!decryptedFile)
						{
							BundleActivator.Log.Error(string.Concat(new string[]
							{
								"解密文件失败file=",
								bidInfo.FileName,
								"!"
							}));
							TbDataContextHelper.Tip.Close();
							return false;
						}
						TbDataContextHelper.Tip.Close();
						return true;
					});
					task.ContinueWith(t => { if (t.IsFaulted) TbDataContextHelper.Tip?.Close(); });
					task.Start();
					LoadingPage dialogTip = TbDataContextHelper.Tip;
					if (dialogTip != null)
					{
						dialogTip.ShowDialog("正在打开文件...");
					}
					result = task.Result;
				}
			}
			catch (Exception ex)
			{
				BundleActivator.Log.Error(ex);
				result = false;
			}
			return result;
		}

		public static bool Un7ZProject(ITbDataContext tbDataContext)
		{
			return PmZipUtils.Un7Z(tbDataContext.FileName, tbDataContext.TemporaryPath, "");
		}

		public static bool Un7ZProject(string zipFile, string zipPath)
		{
			return PmZipUtils.Un7Z(zipFile, zipPath, "");
		}

		/// <summary>
		/// Removes braces and hyphens, e.g. {0a1b2c3d-0000-1111-2222-333344445555} becomes
		/// 0a1b2c3d000011112222333344445555.
		/// </summary>
		private static string GetSourceKey(string akey)
		{
			string result = akey.Replace("{", "");
			result = result.Replace("}", "");
			result = result.Replace("-", "");
			return result;
		}

		/// <summary>
		/// Decrypts into the system temp folder under the same file name as dc.FileName, then
		/// unpacks that copy into dc.TemporaryPath; failure at either step returns false.
		/// </summary>
		public static bool OpenTbFile(BidFileInfor bidInfo, TbDataContext dc, ICaService caSvr)
		{
			string tempPath = Path.GetTempPath();
			string fileName = Path.GetFileName(dc.FileName);
			string zipfile = Path.Combine(tempPath, fileName);
			bool decrypted = TbDataContextHelper.CheckDecryptFileState(bidInfo, caSvr, zipfile);
			bool result;
			if (!decrypted)
			{
				BundleActivator.Log.Error("解密失败!");
				result = false;
			}
			else
			{
				bool unzipped = TbDataContextHelper.Un7ZProject(zipfile, dc.TemporaryPath);
				if (!unzipped)
				{
					BundleActivator.Log.Error("解压文件:" + dc.FileName + "失败");
					result = false;
				}
				else
				{
					result = true;
				}
			}
			return result;
		}

		public static bool SaveTbFile(ITbDataContext tbDataContext, ICaService caSvr, string caToken, string bidderName, string finallyOutFilePath)
		{
			// The braced Guid goes into the header as the token, and its 32-character stripped
			// form is the key that the CA encrypts into encoder.
			string token = Guid.NewGuid().ToString("B");
			string sourceKey = TbDataContextHelper.GetSourceKey(token);
			bool result;
			try
			{
				TbDataContextHelper.Log.Info("sourceToken and sourceKey created");
				string encoder;
				if (!caSvr.EncryptString(sourceKey, out encoder, ""))
				{
					BundleActivator.Log.Error("CA生成密钥失败!");
					BundleActivator.Log.Error("CA生成密钥失败!");
					result = false;
				}
				else
				{
					using (FileDoc fileDoc = new FileDoc())
					{
						// The header starts with status 2. After the unsigned container is hashed
						// and signed, the status becomes 4 and the header is assigned again,
						// because FileHeader is a struct and fileDoc keeps its own copy.
						FileHeader fileHead = default(FileHeader);
						fileHead.FileStatus_v1 = 2;
						// CodeBytes encodes each string into the fixed byte length given as its
						// second argument.
						fileHead.token_v1 = FileDoc.CodeBytes(token, 39);
						fileHead.FileMajorVer_v1 = 1;
						fileHead.FileMinorVer_v1 = 0;
						fileHead.FileType_v1 = 4;
						fileHead.PrjGuid_v3 = FileDoc.CodeBytes(tbDataContext.Configuration.PrjGuid, 39);
						fileHead.PrjVersion_v3 = FileDoc.CodeBytes(tbDataContext.Configuration.Version, 11);
						fileHead.JM_Class_v2 = FileDoc.CodeBytes(caToken, 21);
						fileDoc.FileHead = fileHead;
						fileDoc.Bidder = bidderName;
						fileDoc.EncryptKey = encoder;
						fileDoc.SourceKey = sourceKey;
						TbDataContextHelper.Log.Info("encryptKey: " + encoder);
						if (!Directory.Exists(AppHelper.AppTempCopeDir))
						{
							Directory.CreateDirectory(AppHelper.AppTempCopeDir);
						}
						string encryptedFile = Path.Combine(AppHelper.AppTempCopeDir, Path.GetFileName(tbDataContext.FileName) + ".tmp");
						string unsignedFile = Path.Combine(AppHelper.AppTempCopeDir, Guid.NewGuid().ToString() + ".tmp");
						string signedFile = Path.Combine(AppHelper.AppTempCopeDir, Guid.NewGuid().ToString() + ".tmp");
						// The project file is encrypted into a temp copy, which becomes the
						// container's DataStream. The container is saved unsigned and reloaded to
						// obtain its FileMd5, and that hash is then signed.
						fileDoc.EncryptFile(tbDataContext.FileName, encryptedFile);
						fileDoc.DataStream = new FileStream(encryptedFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
						fileDoc.SaveToFile(unsignedFile);
						BidFileInfor bidFileInfor;
						fileDoc.LoadFromFile(unsignedFile, out bidFileInfor);
						string fileMd5 = bidFileInfor.FileMd5;
						string signData;
						caSvr.SignString(fileMd5, out signData);
						fileDoc.SignData = signData;
						fileHead.FileStatus_v1 = 4;
						fileDoc.FileHead = fileHead;
						TbDataContextHelper.Log.Info(string.Concat(new string[]
						{
							"filemd5:",
							fileMd5,
							"  signData: ",
							signData,
							"   fileName: ",
							tbDataContext.FileName
						}));
						// The signed container is written to a new Guid-named temp file, which
						// then overwrites finallyOutFilePath.
						fileDoc.SaveToFile(signedFile);
						File.Copy(signedFile, finallyOutFilePath, true);
					}
					result = true;
				}
			}
			catch (Exception ex)
			{
				BundleActivator.Log.Error(ex);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Casts the numeric type that FileDoc reads from the file to PackFileType.
		/// </summary>
		public static PackFileType GetFileType(string file)
		{
			return (PackFileType)FileDoc.GetFileFileType(file);
		}

		/// <summary>
		/// Logger for this class, used for informational traces, while errors go to
		/// BundleActivator.Log.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
