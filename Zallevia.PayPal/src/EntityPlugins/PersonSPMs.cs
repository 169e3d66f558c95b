/*
 * Adds no members; all behavior comes from PersonSPMEntity.
 */
using Zallevia.Applications.Persons;

namespace Zallevia.PayPal.EntityPlugins
{
    public class PersonSPMs : PersonSPMEntity
    {
    }
}
