using log4net;
using PMSFramework.Utils;
using ServiceContract.drarolia;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.Public;
using ServiceContract.drarolia.zb;
using ServiceContract.drarolia.zb.Review;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using WPF.PMSUI.views;
using WPF.PMSUI.WaitControl;
using Adds = ServiceContract.drarolia.zb.Review.Adds;
using AddCategory = ServiceContract.drarolia.zb.Review.AddCategory;
using AddCategorys = ServiceContract.drarolia.zb.Review.AddCategorys;


namespace PMSZBService
{
    internal class DataContextService : IZbDataContextBuilder
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private LoadingPage Tip { get; set; }





        private Window GetActiveWind()
        {
            Window window = PlatFormHelper.GetActiveWorkBench(BundleActivator.BundleContext) as Window;
            return window;
        }

        private static bool CheckVersion(IZbDataContext zbDataContext)
        {
            Ini ini = new Ini(AppHelper.AppversionPath);
            string areaname = ini.ReadValue("areaname", "softversion");
            string areano = ini.ReadValue("areano", "softversion");
            string configversion = ini.ReadValue("versionno", "softversion");
            Version verconfig = new Version(configversion);
            string configpath = Path.Combine(zbDataContext.TemporaryPath, AppHelper.Version);
            Ini iniload = new Ini(configpath);
            string areanamemod = iniload.ReadValue("areaname", "softversion");
            string areanomod = iniload.ReadValue("areano", "softversion");
            string version = iniload.ReadValue("versionno", "softversion");
            Version verStart = new Version(version);
            if (!string.IsNullOrEmpty(areaname) && !string.IsNullOrEmpty(areanamemod) && areanamemod.Equals(areaname))
            {
                if (!string.IsNullOrEmpty(areano) && !string.IsNullOrEmpty(areanomod) && areanomod.Equals(areano))
                {
                    if (verconfig < verStart)
                    {
                        BZMessageBoxEx.Error("文件版本高于工具版本", null);
                        return false;
                    }
                }
                else
                {
                    BZMessageBoxEx.Error("文件地区编码和工具地区编码不一致！", null);
                    return false;
                }
            }
            else
            {
                BZMessageBoxEx.Error("文件地区和工具地区不一致！", null);
                return false;
            }
            return true;
        }





        public IZbDataContext CreateDataContext(string filename, PackFileType filetype)
        {
            Tip = new LoadingPage(GetActiveWind(), false);
            var task = new Task<IZbDataContext>(() =>
            {
                ZbDataContext zbDataContext = new ZbDataContext(AppHelper.AppTemporaryDir, filename);
                if (ZbDataContextHelper.OpenProject(zbDataContext, filetype))
                {
                    SetFileTypeOption(zbDataContext, filename);
                    if (!CheckVersion(zbDataContext))
                    {
                        AppHelper.DeleteDir(zbDataContext.TemporaryPath);
                        Tip?.Close();
                        return null;
                    }
                    Tip?.Close();
                    return zbDataContext;
                }
                else
                {
                    Log.Error("openproject error..");
                    Tip?.Close();
                    return null;
                }
            });
            task.ContinueWith(t => { if (t.IsFaulted) Tip?.Close(); });
            task.Start();
            Tip?.ShowDialog("正在打开文件...");
            return task.Result;
        }


        private Node FindNode(List<Nodes> nodes, string token)
        {
            foreach (var item in nodes)
            {
                foreach (var node in item.NodeList)
                {
                    if (node.Token.Equals(token, StringComparison.OrdinalIgnoreCase))
                    {
                        return node;
                    }
                    var found = FindNode(node.NodesList, token);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
        private void BuildNodes(IZbDataContext dataContext)
        {

            var fdNodes = dataContext.Configuration.FileDirectorys.DirectoryList.FirstOrDefault(p => p.Token.Equals(PmsConsts.NodeTokenZb, StringComparison.OrdinalIgnoreCase));
            if (fdNodes == null)
                return;
            var pbMtdNode = FindNode(fdNodes.NodesList, PmsConsts.NodeTokenPbMtd);
            if (pbMtdNode == null)
                return;
            pbMtdNode.Text = PmsConsts.NodeTokenPbMtd;
            var stdNode = new Nodes();
            stdNode.NodeList.Add(new Node() { Token = PmsConsts.TokenReviewTjDef, Text = PmsConsts.TokenReviewTjDef, Hint = PmsConsts.TokenReviewTjDef, Ref = PmsConsts.TokenReviewTj, ModuleRef = PmsConsts.TokenReviewTj });
            pbMtdNode.NodesList.Add(stdNode);
            var nnode = new Node() { Token = "", Text = PmsConsts.TokenReviewTjParam, Hint = PmsConsts.TokenReviewTjParam, Ref = PmsConsts.TokenReviewTjParam, ModuleRef = PmsConsts.TokenReviewTjParam };
            stdNode.NodeList.Add(nnode);
            var astdNode = new Nodes();
            var reviews = dataContext.ReviewConig.Reviews;
            foreach (var review in reviews.ReviewList)
            {
                if (PmsConsts.TokenReviewTj.Equals(review.Subjectref, StringComparison.OrdinalIgnoreCase))
                {

                    continue;
                }

                astdNode.NodeList.Add(new Node() { Token = review.Token, Text = review.Text, Hint = review.Text, Ref = review.Subjectref, ModuleRef = Guid.NewGuid().ToString() });
            }
            nnode.NodesList.Add(astdNode);
        }




        private void CopyReviewRegion(ReviewFlow reviewFlow, ReviewMethodRepository reviewMethodRepository, IZbDataContext dataContext)
        {
            var rwItem = reviewMethodRepository.Groups.MethodgroupsList.SelectMany(p => p.MethodItems.MethodItemList).FirstOrDefault(q => q.MethodKey.Equals(reviewFlow.Defaultrwkey));
            if (rwItem == null)
                return;
            var rwGroups = reviewMethodRepository.Groups.MethodgroupsList.Find(a => a.MethodItems.MethodItemList.Find(b => b.MethodKey.Equals(reviewFlow.Defaultrwkey)) != null);
            var rwRegion = dataContext.ReviewConig.ReviewFlow.ReviewRegion;
            rwRegion.Adds.AddList.Clear();
            rwRegion.Methodkey = rwItem.MethodKey;
            rwRegion.Text = rwItem.Text;
            rwRegion.Tokenref = rwGroups?.Tokenref;
            rwRegion.Subjectref = "Rw";
            rwRegion.Des = rwItem.Description.Value;
            rwRegion.Adds.Innertext = rwItem.Text;
            rwRegion.Adds.Text = rwItem.Text;
            rwRegion.Adds.Methodkey = rwItem.MethodKey;
            rwRegion.Adds.Wayref = rwItem.Wayref;
            foreach (var add in rwItem.Adds.AddList)
            {
                rwRegion.Adds.AddList.Add(new ZbAdd { Innertext = add.Text, Text = add.Text, Key = add.Key, Tokenref = add.Tokenref, Value = add.Value, Datatype = add.Datatype });
            }
        }



        private void CopyAdds(Adds adds, ZbAdds zbAdds)
        {
            zbAdds.Innertext = adds.Innertext;
            zbAdds.Methodkey = adds.Methodkey;
            zbAdds.Wayref = adds.Wayref;
            zbAdds.Text = adds.Text;
            zbAdds.AddList.Clear();
            foreach (var add in adds.AddList)
            {
                var zbadd = new ZbAdd { Innertext = add.Innertext, Text = add.Text, Key = add.Key, Value = add.Value, Tokenref = add.Tokenref, Datatype = add.Datatype };
                zbAdds.AddList.Add(zbadd);
            }
        }
        private void CopyAddsEx(Adds adds, Adds zbAdds)
        {
            zbAdds.Innertext = adds.Innertext;
            zbAdds.Methodkey = adds.Methodkey;
            zbAdds.Wayref = adds.Wayref;
            zbAdds.Text = adds.Text;
            zbAdds.AddList.Clear();
            foreach (var add in adds.AddList)
            {
                var zbadd = new ZbAdd { Innertext = add.Innertext, Text = add.Text, Key = add.Key, Value = add.Value, Tokenref = add.Tokenref, Datatype = add.Datatype };
                zbAdds.AddList.Add(zbadd);
            }
        }

        private void CopyReviewMethod(ReviewMethod reviewmtd, ZbReviewMethod zbReviewMethod, ReviewMethodRepository methodRepository)
        {
            zbReviewMethod.Methodkey = reviewmtd.Methodkey;
            zbReviewMethod.Defaultkey = reviewmtd.Defaultkey;
            zbReviewMethod.Text = reviewmtd.Text;
            zbReviewMethod.Tokenref = reviewmtd.Tokenref;
            zbReviewMethod.Des = reviewmtd.Description.Value;
            if (!string.IsNullOrWhiteSpace(zbReviewMethod.Defaultkey))
            {
                CopyAdds(reviewmtd.Adds, zbReviewMethod.Adds);
                var curMtdItem = methodRepository.Groups.MethodgroupsList.SelectMany(p => p.MethodItems.MethodItemList).FirstOrDefault(q => q.MethodKey.Equals(zbReviewMethod.Defaultkey));
                if (curMtdItem != null)
                {
                    zbReviewMethod.Des = curMtdItem.Description.Value;
                }
            }
        }
        private void CopyReviewPoint(ReviewPoint reviewPoint, ZbReviewPoint zbReviewPoint, ReviewMethodRepository methodRepository)
        {
            zbReviewPoint.Methodkey = reviewPoint.Methodkey;
            zbReviewPoint.Defaultkey = reviewPoint.Defaultkey;
            zbReviewPoint.Text = reviewPoint.Text;
            zbReviewPoint.Tokenref = reviewPoint.Tokenref;
            zbReviewPoint.Des = reviewPoint.Description.Value;
            if (!string.IsNullOrWhiteSpace(zbReviewPoint.Defaultkey))
            {
                CopyAdds(reviewPoint.Adds, zbReviewPoint.Adds);
                var curMtdItem = methodRepository.Groups.MethodgroupsList.SelectMany(p => p.MethodItems.MethodItemList).FirstOrDefault(q => q.MethodKey.Equals(zbReviewPoint.Defaultkey));
                if (curMtdItem != null)
                {
                    zbReviewPoint.Des = curMtdItem.Description.Value;
                }
            }
        }
        private void CopyCategory(AddCategory addCategory, MethodItem methodItem, Adds adds)
        {
            addCategory.Des = methodItem.Description.Value;
            addCategory.Adds.Innertext = methodItem.Text;
            addCategory.Adds.Text = methodItem.Text;
            addCategory.Adds.Methodkey = methodItem.MethodKey;
            addCategory.Adds.Wayref = methodItem.Wayref;
            addCategory.Adds.AddList.Clear();
            foreach (var add in adds.AddList)
            {
                addCategory.Adds.AddList.Add(new ZbAdd { Innertext = add.Innertext, Text = add.Text, Key = add.Key, Value = add.Value, Tokenref = add.Tokenref, Datatype = add.Datatype });
            }
        }
        private void CopyReviewAddCategorys(AddCategorys addCategorys, AddCategorys zbaddCategorys, ReviewMethodRepository methodRepository)
        {
            foreach (var add in addCategorys.AddCategoryList)
            {
                var curaddCategory = new AddCategory { Methodkey = add.Methodkey, Defaultkey = add.Defaultkey, Text = add.Text, Hint = add.Hint, Tokenref = add.Tokenref };
                zbaddCategorys.AddCategoryList.Add(curaddCategory);
                if (!string.IsNullOrWhiteSpace(curaddCategory.Defaultkey))
                {
                    CopyAddsEx(add.Adds, curaddCategory.Adds);
                    var curMtdItem = methodRepository.Groups.MethodgroupsList.SelectMany(p => p.MethodItems.MethodItemList).FirstOrDefault(q => q.MethodKey.Equals(curaddCategory.Defaultkey));
                    if (curMtdItem != null)
                    {
                        curaddCategory.Des = curMtdItem.Description.Value;
                    }
                }
            }
        }
        private string ReplaceTextHint(string hint, Adds zbadds)
        {
            var newhint = hint;
            foreach (var add in zbadds.AddList)
            {
                newhint = newhint.Replace("{" + add.Key + "}", add.Value) + "\r\n";
            }
            return newhint;
        }
        private string ReplaceTextHint(string hint, AddCategorys zbaddcategorys)
        {
            var newhint = hint;
            foreach (var item in zbaddcategorys.AddCategoryList)
            {
                newhint = ReplaceTextHint(newhint, item.Adds);
            }

            return newhint;
        }
        private void CopyReviewContents(string reviewSubject, ReviewContents reviewContents, ZbReviewContents zbreviewContents, ReviewMethodRepository methodRepository)
        {
            zbreviewContents.Innertext = reviewContents.Text;
            zbreviewContents.Action = reviewContents.Action;
            zbreviewContents.Methodkey = reviewContents.Methodkey;
            zbreviewContents.Defaultkey = reviewContents.Defaultkey;
            foreach (var item in reviewContents.RcList)
            {
                var zbrc = new ZbReviewContent { Text = item.Text, Tokenref = item.Tokenref, Methodkey = item.Methodkey, Defaultkey = item.Defaultkey, Des = item.Des, Status = item.Status, Selected = item.Selected, TmpDes = item.TmpDes };
                zbreviewContents.RcList.Add(zbrc);
                if (!string.IsNullOrWhiteSpace(zbrc.Defaultkey))
                {
                    var curMtdItem = methodRepository.Groups.MethodgroupsList.SelectMany(p => p.MethodItems.MethodItemList).FirstOrDefault(q => q.MethodKey.Equals(zbrc.Defaultkey));
                    if (curMtdItem != null)
                    {
                        var addCategory = zbrc.AddCategorys.AddCategoryList.FirstOrDefault(p => p.Methodkey.Equals("default", StringComparison.OrdinalIgnoreCase));
                        if (addCategory == null)
                        {
                            addCategory = new AddCategory { Methodkey = "default" };
                            zbrc.AddCategorys.AddCategoryList.Add(addCategory);
                        }
                        CopyCategory(addCategory, curMtdItem, item.Adds);
                        if (reviewSubject.Equals(PmsConsts.TokenReviewTj, StringComparison.OrdinalIgnoreCase))
                        {
                            zbrc.Tokenref = curMtdItem.Wayref;
                        }
                    }
                }
                else
                {
                    CopyReviewAddCategorys(item.AddCategorys, zbrc.AddCategorys, methodRepository);
                }
                if (!string.IsNullOrWhiteSpace(zbrc.TmpDes))
                {
                    var addCategory = item.AddCategorys.AddCategoryList.FirstOrDefault(p => p.Methodkey.Equals("default", StringComparison.OrdinalIgnoreCase));
                    if (addCategory != null && item.AddCategorys.AddCategoryList.Count > 0)
                    {
                        zbrc.TmpDes = "";
                        foreach (var a in item.AddCategorys.AddCategoryList)
                        {
                            zbrc.TmpDes += a.Text + Environment.NewLine + a.Des + Environment.NewLine;
                        }
                        zbrc.Des = ReplaceTextHint(zbrc.TmpDes, zbrc.AddCategorys);
                    }
                }
            }
        }

        private void AttatchToReviwCfg(ZbReviewConfiguration zbReviewConfiguration, ReviewRepository reviewRepository, ReviewMethodRepository reviewMethodRepository)
        {
            foreach (var review in reviewRepository.Reviews.ReviewList)
            {
                var zbreview = new ZbReview { Text = review.Text, Token = review.Token, Subjectref = review.Subjectref, Pointref = review.Pointref, Wayref = review.Wayref };
                var zbadds = new ZbAdds();
                foreach (var add in review.Adds.AddList)
                {
                    var zbadd = new ZbAdd { Datatype = add.Datatype, DisplayName = add.Datatype, Innertext = add.Innertext, Key = add.Key, Text = add.Text, Tokenref = add.Tokenref, Value = add.Value, Value1 = add.Value1 };
                    zbadds.AddList.Add(zbadd);
                }
                zbreview.Adds = zbadds;
                zbReviewConfiguration.Reviews.ReviewList.Add(zbreview);
                CopyReviewMethod(review.ReviewMethod, zbreview.ReviewMethod, reviewMethodRepository);
                CopyReviewPoint(review.ReviewPoint, zbreview.ReviewPoint, reviewMethodRepository);
                CopyReviewContents(zbreview.Subjectref, review.ReviewContents, zbreview.ReviewContents, reviewMethodRepository);
            }
        }

        private int GetPattern(ReviewFlow reviewFlow)
        {
            if (!"1".Equals(System.Configuration.ConfigurationManager.AppSettings["DealPatternByTjReviewContents"]))
            {
                return reviewFlow.Pattern - 1;
            }
            else
            {
                if (reviewFlow.Pattern == 0)
                {
                    return reviewFlow.Pattern;
                }
                else if (2 == reviewFlow.Pattern)
                {
                    return reviewFlow.Pattern - 1;
                }
                else if (1 == reviewFlow.Pattern)
                {
                    return reviewFlow.Pattern;
                }
            }
            return 0;
        }


        private void CopyFlowTemplate(IZbDataContext dataContext)
        {
            if (dataContext != null)
            {
                var evalDir = System.IO.Path.Combine(dataContext.TemporaryPath, PmsConsts.EvalDir);
                string reviewFlowRepositoryFile = Path.Combine(evalDir, PmsConsts.ReviewFlowRepositoryXml);
                string reviewMethodRepositoryFile = Path.Combine(evalDir, PmsConsts.ReviewMethodRepositoryXml);
                string reviewRepositoryFile = Path.Combine(evalDir, PmsConsts.ReviewRepositoryXml);
                var reviewFlowRepository = XmlSerializerHelper.XmlDeserializeFromFile<ReviewFlowRepository>(reviewFlowRepositoryFile, Encoding.UTF8, true);
                var reviewMethodRepository = XmlSerializerHelper.XmlDeserializeFromFile<ReviewMethodRepository>(reviewMethodRepositoryFile, Encoding.UTF8, true);
                var reviewRepository = XmlSerializerHelper.XmlDeserializeFromFile<ReviewRepository>(reviewRepositoryFile, Encoding.UTF8, true);
                var reviewFlow = reviewFlowRepository.Reviewflows.RflowList.FirstOrDefault(p => p.Defaultflow.Equals("1", StringComparison.OrdinalIgnoreCase));
                if (reviewFlow == null)
                    return;
                var zbReviewFlow = dataContext.ReviewConig.ReviewFlow;
                zbReviewFlow.Text = reviewFlow.Text;
                zbReviewFlow.Key = reviewFlow.Key;
                zbReviewFlow.Tokenref = reviewFlow.Tokenref;
                zbReviewFlow.Pattern = GetPattern(reviewFlow);
                zbReviewFlow.Flowid = reviewFlow.Flowid;
                zbReviewFlow.Des = reviewFlow.Des;
                AttatchToReviwCfg(dataContext.ReviewConig, reviewRepository, reviewMethodRepository);
                CopyReviewRegion(reviewFlow, reviewMethodRepository, dataContext);
                XmlSerializerHelper.XmlSerializeToFile(dataContext.ReviewConig, Path.Combine(dataContext.TemporaryPath, PmsConsts.ReviewConfigurationXml), Encoding.UTF8);
                BuildNodes(dataContext);
                XmlSerializerHelper.XmlSerializeToFile(dataContext.Configuration, Path.Combine(dataContext.TemporaryPath, PmsConsts.ZbTemplateFile), Encoding.UTF8);
            }
        }


        public IZbDataContext CreateDataContext(string unzippath)
        {
            ZbDataContext zbDataContext = new ZbDataContext(unzippath);
            return zbDataContext;
        }

        public IZbDataContext CreateDataContextByBus()
        {
            ZbDataContext zbDataContext = new ZbDataContext(AppHelper.AppTemporaryDir, "");
            if (File.Exists(AppHelper.BusConfFilePath))
            {
                File.Copy(AppHelper.BusConfFilePath, Path.Combine(zbDataContext.TemporaryPath, PmsConsts.BusConfPath), true);
            }
            return zbDataContext;
        }
        public IZbDataContext CreateDataContext(string srcfile, string destfile)
        {
            ZbDataContext zbDataContext = new ZbDataContext(AppHelper.AppTemporaryDir, destfile);
            AppHelper.CopyFolder(srcfile, zbDataContext.TemporaryPath);
            string versionFile = System.IO.Path.Combine(AppHelper.AppDir, PmsConsts.FileVersion);
            if (File.Exists(versionFile))
            {
                File.Copy(versionFile, System.IO.Path.Combine(zbDataContext.TemporaryPath, PmsConsts.FileVersion), true);
            }
            zbDataContext.Configuration.PrjGuid = Guid.NewGuid().ToString();
            zbDataContext.Configuration.Version = "0";
            zbDataContext.Configuration.AddVersion = "0";
            AppHelper.Zbprjguid = zbDataContext.Configuration.PrjGuid;
            CopyFlowTemplate(zbDataContext);
            SetFileTypeOption(zbDataContext, srcfile);
            zbDataContext.BidFileType = BidFileType.PMSZB;
            return zbDataContext;
        }
        public IZbDataContext CreateTbsContext(string srcfile, string destfile, string zbfile)
        {
            ZbDataContext zbDataContext = new ZbDataContext(AppHelper.AppTemporaryDir, destfile);
            if (srcfile.Equals(""))
            {
                srcfile = $"{AppHelper.AppTemplatesDir}控制价模板\\";
            }
            AppHelper.CopyFolder(srcfile, zbDataContext.TemporaryPath);
            string versionFile = System.IO.Path.Combine(AppHelper.AppDir, PmsConsts.FileVersion);
            if (File.Exists(versionFile))
            {
                File.Copy(versionFile, System.IO.Path.Combine(zbDataContext.TemporaryPath, PmsConsts.FileVersion), true);
            }
            string inputFile = System.IO.Path.Combine(zbfile, PmsConsts.InputInterfaceConfPath);
            if (File.Exists(inputFile))
            {
                File.Copy(inputFile, System.IO.Path.Combine(zbDataContext.TemporaryPath, PmsConsts.InputInterfaceConfPath), true);
            }
            string inputqdFile = System.IO.Path.Combine(zbfile, AppHelper.QdConfig);
            if (File.Exists(inputqdFile))
            {
                File.Copy(inputqdFile, System.IO.Path.Combine(zbDataContext.TemporaryPath, AppHelper.QdConfig), true);
            }
            string srcqddir = System.IO.Path.Combine(zbfile, AppHelper.ZbQdDir);
            if (Directory.Exists(srcqddir))
            {
                AppHelper.CopyFolder(srcqddir, System.IO.Path.Combine(zbDataContext.TemporaryPath, AppHelper.ZbQdDir));
            }
            zbDataContext.Configuration.PrjGuid = "";
            zbDataContext.Configuration.Version = "0";
            zbDataContext.Configuration.AddVersion = "0";
            zbDataContext.BidFileType = BidFileType.PMSTBS;
            return zbDataContext;
        }
        public IZbDataContext CreateTbsContext(IZbDataContext zbDataContext, string srcfile, string destfile)
        {
            ZbDataContext TbsDataContext = new ZbDataContext(AppHelper.AppTemporaryDir, destfile);
            AppHelper.CopyFolder(srcfile, TbsDataContext.TemporaryPath);
            string versionFile = System.IO.Path.Combine(AppHelper.AppDir, PmsConsts.FileVersion);
            if (File.Exists(versionFile))
            {
                File.Copy(versionFile, System.IO.Path.Combine(TbsDataContext.TemporaryPath, PmsConsts.FileVersion), true);
            }
            TbsDataContext.Configuration.PrjGuid = "";
            TbsDataContext.Configuration.Version = "0";
            TbsDataContext.Configuration.AddVersion = "0";
            TbsDataContext.BidFileType = BidFileType.PMSTBS;
            return TbsDataContext;
        }

        private void GetZbSaveFileExt(string file, out string defExt, out string defExtEx)
        {

            Ini ini = new Ini(file);
            try
            {
                defExt = ini.ReadValue("SaveExt", "ZBFile");
                defExtEx = ini.ReadValue("SaveBCExt", "ZBFile");
            }
            catch (Exception ex)
            {
                Log.Error(Log, ex);
                defExt = ".招标文件";
                defExtEx = ".补充文件";
            }
        }

        private void SetFileTypeOption(IZbDataContext zbDataContext, string filename)
        {
            var initfile = zbDataContext.TemporaryPath + PmsConsts.ConfigIniFile;
            string defExt, defExtEx;
            GetZbSaveFileExt(initfile, out defExt, out defExtEx);

            var ext = Path.GetExtension(filename) ?? "";
            if (ext.Equals(defExt))
            {
                zbDataContext.BidFileType = BidFileType.ZbFile;
                zbDataContext.EditMode = EditMode.Exclusive;
            }
            else if (ext.Equals(PmsConsts.ExtZbprj) || ext.Equals(PmsConsts.ExtZbprjEx))
            {
                zbDataContext.BidFileType = BidFileType.PMSZB;
                zbDataContext.EditMode = EditMode.Concurrent;
            }
            else if (ext.Equals(defExtEx))
            {
                zbDataContext.BidFileType = BidFileType.BcFile;

                zbDataContext.EditMode = EditMode.Exclusive;
            }
            else if (ext.Equals(PmsConsts.ExtAddprj) || ext.Equals(PmsConsts.ExtAddprjEx))
            {
                zbDataContext.BidFileType = BidFileType.BcFile;
                zbDataContext.EditMode = EditMode.Concurrent;
            }
            else
            {
                zbDataContext.BidFileType = BidFileType.PMSZB;
                zbDataContext.EditMode = EditMode.Concurrent;
            }
        }
        public bool SaveDataContext(IZbDataContext dataContext)
        {
            return ZbDataContextHelper.SaveProject(dataContext);
        }
        public bool ReleaseBidFile(IZbDataContext dataContext, string filename)
        {
            return ZbDataContextHelper.SaveZbFile(dataContext, filename);
        }


        public bool ReleaseBcFile(IZbDataContext dataContext)
        {
            throw new NotImplementedException();
        }

        public PackFileType GetFileType(string filename)
        {
            return ZbDataContextHelper.GetFileType(filename);
        }

        public bool ReleaseKzjFile(IZbDataContext dataContext, string filename)
        {
            return ZbDataContextHelper.SaveKzjFile(dataContext, filename);
        }
    }
}
