/*
 * View model for a tree of bill items: each node carries code, quantity and unit data, plus child
 * nodes in an observable collection. Toggling BindingQd broadcasts a SendBindingQdInfo message
 * through the DevExpress messenger. When the node is bound, the message carries its code and
 * section number; when unbound, it carries empty strings. Listeners learn which item is linked
 * without holding a reference to the node.
 */
using DevExpress.Mvvm;
using System.Collections.ObjectModel;

namespace ServiceContract.drarolia.InputSSWC.RateInformation
{
    public class QdInformation: ViewModelBase
    {
        public QdInformation()
        {
            QdInformations = new ObservableCollection<QdInformation>();
            IsVisibility = true;
            // The backing field is set directly, so no change notification is raised during
            // construction.
            _isEnabled = true;
        }

        /// <summary>
        /// 清单的标段序号
        /// </summary>
        public string BdNumber { get; set; }

        /// <summary>
        /// 标段名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 清单工程量Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 清单编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 清单的名称
        /// </summary>
        public string QdName { get; set; }
        /// <summary>
        /// 清单特征项目
        /// </summary>
        public string S { get; set; }
        /// <summary>
        /// 工程量数量
        /// </summary>
        public decimal Number { get; set; }
        /// <summary>
        /// 工程量单位
        /// </summary>
        public string Unit { get; set; }

        private bool bindingQd = false;
        /// <summary>
        /// 绑定清单
        /// </summary>
        public bool BindingQd
        {
            get
            {
                return bindingQd;
            }
            set {
                bindingQd = value;
                // Both values default to empty strings, which is what listeners receive when the
                // binding is cleared; e.g. setting false on a node with Code "010101" sends QdBm
                // "".
                string qdBm = "";
                string bdNumber = "";
                if (bindingQd)
                {
                    qdBm = Code;
                    bdNumber = BdNumber;
                }

                // The message goes out on every assignment, even when the value is unchanged, and
                // before the property-changed event is raised.
                Messenger.Default.Send(new SendBindingQdInfo()
                {
                  QdBm=qdBm,
                  BdNumber=bdNumber
                });
                this.RaisePropertyChanged(() => BindingQd);
            }
        }

        /// <summary>
        /// 清单是否可以显示
        /// </summary>
        public bool IsVisibility { get; set; }

        private bool _isEnabled;
        /// <summary>
        /// 清单是否可以编辑启用
        /// </summary>
        public bool IsEnabled {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                this.RaisePropertyChanged(() => IsEnabled);
            }
        }


        /// <summary>
        /// 子工程量
        /// </summary>
        public ObservableCollection<QdInformation> QdInformations { get; set; }
    }
    
}
