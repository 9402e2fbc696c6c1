/*
 * An empty class whose only member is a parameterless constructor that does nothing.
 */
namespace TORNETIA
{
    /// <summary>
    /// OBSOLETE
    /// </summary>
    class BitImageCommand
    {
        public BitImageCommand()
        {

        }


    }
}
