/*
 * Enums describing a project's system type, the wizard states and how a project is started.
 */
using System.ComponentModel.DataAnnotations;

namespace PAConfig.ViewModel
{
    public enum PaSystemType { SingleSystem, DualSystem }

    /// <summary>
    /// Declaration order gives each state its numeric value, starting from zero.
    /// </summary>
    public enum ProjectWizardState
    {
            ProjectDatabaseState,
            ProjectSystemTypeState,
            ProjectSystemSetupState,
            ProjectDefaultsState,
            ProjectFeaturesState,
            ProjectSummaryState,
            ProjectImportDatabaseState,
            ProjectConnectAndGetState,
    }
    public enum ProjectType { NewFromScratch, ImportExisting, ConnectAndGet }
}
