/*
 * Carries one check's name, status, result, token, numeric type, must flag, description and
 * exception text for data binding. Unlike CheckBase, every setter raises PropertyChanged
 * unconditionally, so assigning the same value again still refreshes bound views.
 */
using System;
using DevExpress.Mvvm;
using ServiceContract.drarolia.Check.Enum;

namespace ServiceContract.drarolia.Check.Enties
{
    public class CheckItem : ViewModelBase
    {
        /// <summary>
        /// Fields start at their type defaults until a setter runs: null strings, zero integers,
        /// and the zero value of each enum.
        /// </summary>
        private string _checkName;
        private CheckStatusEnum _checkStatus;
        private CheckResultEnum _checkResult;
        private string _checkToken;
        private int _type;
        private int _isMust;
        private string _descrption;
        private string _exceptionInfo;

        public string CheckName
        {
            get => _checkName;
            set
            {
                _checkName = value;
                // Property names are passed as string literals, so renaming a property without
                // changing its string leaves bindings waiting on the old name.
                RaisePropertyChanged("CheckName");
            }
        }

        public CheckStatusEnum CheckStatus
        {
            get => _checkStatus;
            set
            {
                _checkStatus = value;
                RaisePropertyChanged("CheckStatus");
            }
        }

        public CheckResultEnum CheckResult
        {
            get => _checkResult;
            set
            {
                _checkResult = value;
                RaisePropertyChanged("CheckResult");
            }
        }

        public string CheckToken
        {
            get => _checkToken;
            set
            {
                _checkToken = value;
                RaisePropertyChanged("CheckToken");
            }
        }

        public int Type
        {
            get => _type;
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }

        /// <summary>
        /// A plain int with no range check; any integer is stored and announced.
        /// </summary>
        public int IsMust
        {
            get => _isMust;
            set
            {
                _isMust = value;
                RaisePropertyChanged("IsMust");
            }
        }

        public string Descrption
        {
            get => _descrption;
            set
            {
                _descrption = value;
                RaisePropertyChanged("Descrption");
            }
        }

        public string ExceptionInfo
        {
            get => _exceptionInfo;
            set
            {
                _exceptionInfo = value;
                RaisePropertyChanged("ExceptionInfo");
            }
        }
    }
}
