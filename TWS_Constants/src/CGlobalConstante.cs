/*
 * Holds a shared constant GUID string for an unknown user.
 */
namespace TWS_Constants
{
    public class CGlobalConstante
    {
        public const string unkownUserGuig = "98D3DCAB-2155-4ad9-88BA-97328ED70B74";
    }
}
