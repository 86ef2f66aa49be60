/*
 * Extends CheckBase with bindable CheckName and CheckDesc strings and keeps its rule of notifying
 * only on an actual change. A result therefore carries code, name and both values alongside its
 * check text.
 */
using DevExpress.Mvvm;

namespace ServiceContract.drarolia.Check.Enties
{
    public class CheckResultData : CheckBase
    {
        private string _checkName;

        public string CheckName
        {
            get => _checkName;
            set
            {
                if (_checkName == value) return;
                _checkName = value;
                RaisePropertyChanged("CheckName");
            }
        }
        private string _checkDesc;
        public string CheckDesc
        {
            get => _checkDesc;
            set
            {
                if (_checkDesc == value) return;
                _checkDesc = value;
                RaisePropertyChanged("CheckDesc");
            }
        }
    }
}
