/*
 * Describes one template that is linked to a setting through kAmeiseSetting. Its switches are int
 * flags that hold 1 for on and 0 for off. The constructor turns on IsSilent and ExecuteWorkflows
 * and sets the strings to empty. IsValid decides whether the template is complete enough to use.
 */
using System;

namespace QualeBex.Core
{
    public class AmeiseTemplate
    {
        public int kAmeiseTemplate { get; set; }

        public AmeiseTarget Target { get; set; }

        public AmeiseTemplateType Type { get; set; }

        /// <summary>
        /// Key of the owning AmeiseSetting. Zero means no setting has been chosen, and IsValid
        /// rejects it.
        /// </summary>
        public int kAmeiseSetting { get; set; }

        public int TemplateId { get; set; }

        public string TemplateName { get; set; }

        public int IsDemo { get; set; }

        public int IsSilent { get; set; }

        public int WriteLog { get; set; }

        public int LogErrors { get; set; }

        public int LogWarnings { get; set; }

        public int LogImport { get; set; }

        public int LogUpdates { get; set; }

        public int LogOthers { get; set; }

        public int WriteErrorsCSV { get; set; }

        public int WriteWarningsCSV { get; set; }

        public int ExecuteWorkflows { get; set; }

        public string Prefix { get; set; }

        public string ExportPath { get; set; }

        public AmeiseTemplate()
        {
            IsSilent = 1;
            ExecuteWorkflows = 1;
            TemplateName = "";
            Prefix = "";
            ExportPath = "";
        }

        /// <summary>
        /// Requires a name, a nonzero setting key and a nonzero TemplateId. Only Export templates
        /// also need both Prefix and ExportPath, so a template of any other type passes with those
        /// empty.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrEmpty(TemplateName))
            {
                return false;
            }

            if (kAmeiseSetting == 0)
            {
                return false;
            }

            if (TemplateId == 0)
            {
                return false;
            }

            if (Type == AmeiseTemplateType.Export)
            {
                if (string.IsNullOrEmpty(Prefix) || string.IsNullOrEmpty(ExportPath))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
