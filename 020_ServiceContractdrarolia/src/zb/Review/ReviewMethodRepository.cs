/*
 * Loads a method repository from a UTF-8 XML file, or accepts one through Init, then selects
 * method groups by fixed Key codes. Each group getter returns the first group whose Key equals its
 * code, or null when none matches or no repository is held. MethodgroupManagerHelper then finds an
 * item inside a group by wayref and reads its "point" value.
 */
using System.Linq;
using ServiceContract.drarolia.Public;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.zb.Review
{
    public class ReviewMethodRepositoryMgr
    {
        private ReviewMethodRepository _methodRep = null;

        public ReviewMethodRepositoryMgr(string filename)
        {
            // Loading happens once, here, with no check that the file exists.
            CreateReviewMethodRep(filename);
        }
        public ReviewMethodRepositoryMgr()
        {
        }
        public void Init(ReviewMethodRepository reviewMethodRep)
        {
            _methodRep = reviewMethodRep;
        }

        private void CreateReviewMethodRep(string filename)
        {
            _methodRep = XmlSerializerHelper.XmlDeserializeFromFile<ReviewMethodRepository>(filename, System.Text.Encoding.UTF8,true);
        }

        public ReviewMethodRepository GetReviewMethodRep()
        {
            return _methodRep;
        }

        /// <summary>
        /// 技术得分
        /// </summary>
        public Methodgroup GetTecPsMethod()
        {
            // Matching is exact and ordinal; if two groups share the key "30000", the first one in
            // file order is returned.
            return _methodRep?.Groups.MethodgroupsList.Where(p => p.Key.Equals("30000")).ToList().FirstOrDefault();
        }
        /// <summary>
        /// 技术汇总
        /// </summary>
        public Methodgroup GetTecHzMethod()
        {
            return _methodRep?.Groups.MethodgroupsList.Where(p => p.Key.Equals("40000")).ToList().FirstOrDefault();
        }
        /// <summary>
        /// 技术打分参数
        /// </summary>
        public Methodgroup GetTecDaFenParams()
        {
            return _methodRep?.Groups.MethodgroupsList.Where(p => p.Key.Equals("50000")).ToList().FirstOrDefault();
        }

        /// <summary>
        /// 标书模块配置
        /// </summary>
        public Methodgroup GetBiaoShuParts()
        {
            return _methodRep?.Groups.MethodgroupsList.Where(p => p.Key.Equals("20000")).ToList().FirstOrDefault();
        }
    }

    public static  class MethodgroupManagerHelper
    {
        /// <summary>
        /// Chains the two lookups: first the item with this wayref, then that item's add keyed
        /// "point". The result is null if either step finds nothing.
        /// </summary>
        public static string GetBiaoShuPartsValueByWayref(Methodgroup methodgroup,string wayref)
        {
            MethodAdds ma = GetTjMethodAddsByWayref(methodgroup,wayref)?.Adds;
           return ma?.AddList.Where(p => p.Key.Equals("point")).FirstOrDefault()?.Value;
        }

        public static MethodItem GetTjMethodAddsByWayref(Methodgroup methodgroup,string wayref)
        {

            // The group must not be null and must have its MethodItems and list in place; unlike
            // the ?. chain in the caller, a null group throws here.
            return methodgroup.MethodItems.MethodItemList.Where(p=>p.Wayref.Equals(wayref)).FirstOrDefault();
        }
    }
}
