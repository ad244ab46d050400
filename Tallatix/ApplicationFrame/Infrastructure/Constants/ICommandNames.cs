/*
 * Defines one string constant per command name, so callers can refer to commands through members
 * instead of typing the literal strings.
 */
namespace Tallatix.ApplicationFrame.Infrastructure.Constants
{
	/// <summary>
	/// The class is not static and keeps its implicit public constructor, so this attribute
	/// suppresses analysis rule CA1053.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "WPF Task unbekannt")]
    public class ICommandNames
    {
        /// <summary>
        /// Only ViewButton and DakotaFetchCommand hold values identical to their member names;
        /// every other value starts with "Show" and differs from its member name.
        /// </summary>
        public const string ViewButton = "ViewButton";
        public const string CompanySelectionCommand = "ShowCompanySelection";
        public const string CostCenterCommand = "ShowCostCenter";
        public const string CostUnitCommand = "ShowCostUnit";
        public const string CompensationBoardCommand = "ShowCompensationBoard";
        public const string CompensationBoardOverviewCommand = "ShowCompensationBoardOverview";
        public const string HealthInsuranceCommand = "ShowHealthInsurance";
        public const string PensionFundsCommand = "ShowPensionFunds";
        public const string FederalStatesCommand = "ShowFederalStates";
        public const string RiskClassCommand = "ShowRiskClass";
        public const string HolidaysCommand = "ShowHolidays";
        public const string PayTypesCommand = "ShowPayTypes";
        public const string GroupAccidentInsuranceCommand = "ShowGroupAccidentInsurance";
        /// <summary>
        /// Unlike its neighbours, the value has no "Show" prefix, so it cannot be derived from the
        /// member name by that pattern.
        /// </summary>
        public const string DakotaFetchCommand = "DakotaFetchCommand";
        public const string JobReferenceCommand = "ShowJobReference";
        public const string DakotaResendCommand = "ShowDakotaResend";
    }
}
