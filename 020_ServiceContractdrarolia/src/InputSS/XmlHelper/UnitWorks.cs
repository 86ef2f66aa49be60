using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.InputSS.XmlHelper
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute("UnitWorks", Namespace = "", IsNullable = false)]
    public class UnitWorks
    {
        [XmlIgnore]
        public long ID { get; set; }
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private Configure configureField;

        private AttrInfos attrInfosField;

        private AddiInfos addiInfosField;

        private Summary summaryField;

        private BillTable billTableField;

        private PreliminariesTable preliminariesTableField;

        private ExtraTable extraTableField;

        private ProvisionalSums provisionalSumsField;

        private MaterialAppraisals materialAppraisalsField;

        private SpecialtyAppraisals specialtyAppraisalsField;

        private System.Collections.Generic.List<object> dayWorksField;

        private ServiceCosts serviceCostsField;

        private ClaimsCosts claimsCostsField;

        private SitevisaCosts sitevisaCostsField;

        private Resource resourceField;

        private StatutoryFees statutoryFeesField;

        private TaxTable taxTableField;

        private EmployerMaterials employerMaterialsField;

        private ContractorMaterials contractorMaterialsField;

        private string relFileNameField;

        private string numberField;

        private string nameField;

        private decimal totalField;

        private string specialtyField;

        private string purposesField;

        private string scaleField;

        private int valuationMethodField;

        private UnitWorksTaxModel taxModelField;

        private string listingIdentityField;

        private string normIdentityField;

        private string remarkField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RelFileName
        {
            get
            {
                return this.relFileNameField;
            }
            set
            {
                this.relFileNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Number
        {
            get
            {
                return this.numberField;
            }
            set
            {
                this.numberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Total
        {
            get
            {
                return this.totalField;
            }
            set
            {
                this.totalField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Specialty
        {
            get
            {
                return this.specialtyField;
            }
            set
            {
                this.specialtyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Purposes
        {
            get
            {
                return this.purposesField;
            }
            set
            {
                this.purposesField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Scale
        {
            get
            {
                return this.scaleField;
            }
            set
            {
                this.scaleField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ValuationMethod
        {
            get
            {
                return this.valuationMethodField;
            }
            set
            {
                this.valuationMethodField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public UnitWorksTaxModel TaxModel
        {
            get
            {
                return this.taxModelField;
            }
            set
            {
                this.taxModelField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ListingIdentity
        {
            get
            {
                return this.listingIdentityField;
            }
            set
            {
                this.listingIdentityField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NormIdentity
        {
            get
            {
                return this.normIdentityField;
            }
            set
            {
                this.normIdentityField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Remark
        {
            get
            {
                return this.remarkField;
            }
            set
            {
                this.remarkField = value;
            }
        }

        public Configure Configure
        {
            get
            {
                return this.configureField;
            }
            set
            {
                this.configureField = value;
            }
        }

        public AttrInfos AttrInfos
        {
            get
            {
                return this.attrInfosField;
            }
            set
            {
                this.attrInfosField = value;
            }
        }

        public AddiInfos AddiInfos
        {
            get
            {
                return this.addiInfosField;
            }
            set
            {
                this.addiInfosField = value;
            }
        }

        public Summary Summary
        {
            get
            {
                return this.summaryField;
            }
            set
            {
                this.summaryField = value;
            }
        }

        public BillTable BillTable
        {
            get
            {
                return this.billTableField;
            }
            set
            {
                this.billTableField = value;
            }
        }

        public PreliminariesTable PreliminariesTable
        {
            get
            {
                return this.preliminariesTableField;
            }
            set
            {
                this.preliminariesTableField = value;
            }
        }

        public ExtraTable ExtraTable
        {
            get
            {
                return this.extraTableField;
            }
            set
            {
                this.extraTableField = value;
            }
        }

        public ProvisionalSums ProvisionalSums
        {
            get
            {
                return this.provisionalSumsField;
            }
            set
            {
                this.provisionalSumsField = value;
            }
        }

        public MaterialAppraisals MaterialAppraisals
        {
            get
            {
                return this.materialAppraisalsField;
            }
            set
            {
                this.materialAppraisalsField = value;
            }
        }

        public SpecialtyAppraisals SpecialtyAppraisals
        {
            get
            {
                return this.specialtyAppraisalsField;
            }
            set
            {
                this.specialtyAppraisalsField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("DayWorkGroup", typeof(DayWorkGroup), IsNullable = false)]
        [System.Xml.Serialization.XmlArrayItemAttribute("DayWorkItem", typeof(DayWorkItem), IsNullable = false)]
        public List<object> DayWorks
        {
            get
            {
                return this.dayWorksField;
            }
            set
            {
                this.dayWorksField = value;
            }
        }

        public ServiceCosts ServiceCosts
        {
            get
            {
                return this.serviceCostsField;
            }
            set
            {
                this.serviceCostsField = value;
            }
        }

        public ClaimsCosts ClaimsCosts
        {
            get
            {
                return this.claimsCostsField;
            }
            set
            {
                this.claimsCostsField = value;
            }
        }

        public SitevisaCosts SitevisaCosts
        {
            get
            {
                return this.sitevisaCostsField;
            }
            set
            {
                this.sitevisaCostsField = value;
            }
        }

        public Resource Resource
        {
            get
            {
                return this.resourceField;
            }
            set
            {
                this.resourceField = value;
            }
        }

        public StatutoryFees StatutoryFees
        {
            get
            {
                return this.statutoryFeesField;
            }
            set
            {
                this.statutoryFeesField = value;
            }
        }

        public TaxTable TaxTable
        {
            get
            {
                return this.taxTableField;
            }
            set
            {
                this.taxTableField = value;
            }
        }

        public EmployerMaterials EmployerMaterials
        {
            get
            {
                return this.employerMaterialsField;
            }
            set
            {
                this.employerMaterialsField = value;
            }
        }

        public ContractorMaterials ContractorMaterials
        {
            get
            {
                return this.contractorMaterialsField;
            }
            set
            {
                this.contractorMaterialsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class ConfigureDecimal
    {

        private string resourcePriceField;

        private string concretePriceField;

        private string resourceQuantityField;

        private string normPriceField;

        private string normWastageField;

        private string normCompositiveField;

        private string quantityField;

        private string listCompositiveField;

        private string appraisalsField;

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "integer")]
        public string ResourcePrice
        {
            get
            {
                return this.resourcePriceField;
            }
            set
            {
                this.resourcePriceField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "integer")]
        public string ConcretePrice
        {
            get
            {
                return this.concretePriceField;
            }
            set
            {
                this.concretePriceField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "integer")]
        public string ResourceQuantity
        {
            get
            {
                return this.resourceQuantityField;
            }
            set
            {
                this.resourceQuantityField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "integer")]
        public string NormPrice
        {
            get
            {
                return this.normPriceField;
            }
            set
            {
                this.normPriceField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "integer")]
        public string NormWastage
        {
            get
            {
                return this.normWastageField;
            }
            set
            {
                this.normWastageField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "integer")]
        public string NormCompositive
        {
            get
            {
                return this.normCompositiveField;
            }
            set
            {
                this.normCompositiveField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "integer")]
        public string Quantity
        {
            get
            {
                return this.quantityField;
            }
            set
            {
                this.quantityField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "integer")]
        public string ListCompositive
        {
            get
            {
                return this.listCompositiveField;
            }
            set
            {
                this.listCompositiveField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "integer")]
        public string Appraisals
        {
            get
            {
                return this.appraisalsField;
            }
            set
            {
                this.appraisalsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Charges
    {

        private List<ChargeItem> chargeItemField;

        private string chargeIDField;

        private string nameField;

        private string remarkField;

        [System.Xml.Serialization.XmlElementAttribute("ChargeItem")]
        public List<ChargeItem> ChargeItem
        {
            get
            {
                return this.chargeItemField;
            }
            set
            {
                this.chargeItemField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ChargeID
        {
            get
            {
                return this.chargeIDField;
            }
            set
            {
                this.chargeIDField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Remark
        {
            get
            {
                return this.remarkField;
            }
            set
            {
                this.remarkField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class ChargeItem
    {

        private List<ChargeItem> chargeItem1Field;

        private string calcVariableField;

        private string nameField;

        private string calcBasisField;

        private string formulaField;

        private decimal rateField;

        private string decimalField;

        private string kindCodeField;

        private string remarkField;

        [System.Xml.Serialization.XmlElementAttribute("ChargeItem")]
        public List<ChargeItem> ChargeItem1
        {
            get
            {
                return this.chargeItem1Field;
            }
            set
            {
                this.chargeItem1Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CalcVariable
        {
            get
            {
                return this.calcVariableField;
            }
            set
            {
                this.calcVariableField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CalcBasis
        {
            get
            {
                return this.calcBasisField;
            }
            set
            {
                this.calcBasisField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Formula
        {
            get
            {
                return this.formulaField;
            }
            set
            {
                this.formulaField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Rate
        {
            get
            {
                return this.rateField;
            }
            set
            {
                this.rateField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute(DataType = "integer")]
        public string Decimal
        {
            get
            {
                return this.decimalField;
            }
            set
            {
                this.decimalField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string KindCode
        {
            get
            {
                return this.kindCodeField;
            }
            set
            {
                this.kindCodeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Remark
        {
            get
            {
                return this.remarkField;
            }
            set
            {
                this.remarkField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class AttrInfoItem
    {

        private List<AttrInfoItem> attrInfoItem1Field;

        private string codeField;

        private string nameField;

        private string valueField;

        private string remarkField;

        [System.Xml.Serialization.XmlElementAttribute("AttrInfoItem")]
        public List<AttrInfoItem> AttrInfoItem1
        {
            get
            {
                return this.attrInfoItem1Field;
            }
            set
            {
                this.attrInfoItem1Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Code
        {
            get
            {
                return this.codeField;
            }
            set
            {
                this.codeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Remark
        {
            get
            {
                return this.remarkField;
            }
            set
            {
                this.remarkField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class AddiInfoItem
    {

        private List<AddiInfoItem> addiInfoItem1Field;

        private string codeField;

        private string nameField;

        private string valueField;

        private string remarkField;

        [System.Xml.Serialization.XmlElementAttribute("AddiInfoItem")]
        public List<AddiInfoItem> AddiInfoItem1
        {
            get
            {
                return this.addiInfoItem1Field;
            }
            set
            {
                this.addiInfoItem1Field = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Code
        {
            get
            {
                return this.codeField;
            }
            set
            {
                this.codeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Remark
        {
            get
            {
                return this.remarkField;
            }
            set
            {
                this.remarkField = value;
            }
        }
    }
}
