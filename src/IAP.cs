/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace SimulatedConcentrator
{
    class IAP
    {
        public IAP()
        { }
    }
}
