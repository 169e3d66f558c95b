/*
 * Adds no members; all behavior comes from CompanySPMEntity.
 */
using Zallevia.Applications.CompanyObject;

namespace Zallevia.PayPal.EntityPlugins
{
    public class CompanySPMs : CompanySPMEntity
    {
    }
}
