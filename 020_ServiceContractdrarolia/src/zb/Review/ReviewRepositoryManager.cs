/*
 * Loads a ReviewRepository from a UTF-8 XML file once, at construction, and returns that same
 * instance on every call, so changes made through one reference are seen by all holders. Unlike
 * ReviewManager, it does not check first that the file exists.
 */
using System.Xml.Serialization;
using ServiceContract.drarolia.Public;

namespace ServiceContract.drarolia.zb.Review
{
    public class ReviewRepositoryManager
    {
        private readonly string _filename;
        private ReviewRepository _reviewRep;

        public ReviewRepositoryManager(string filename)
        {
            _filename = filename;
            _reviewRep = CreateReviewRepository();
        }

        private ReviewRepository CreateReviewRepository()
        {
            return XmlSerializerHelper.XmlDeserializeFromFile<ReviewRepository>(_filename, System.Text.Encoding.UTF8, true);
        }

        public ReviewRepository GetReviewRepository()
        {
            return _reviewRep;
        }

    }

}
