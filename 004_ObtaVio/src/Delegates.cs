/*
 * Declares UpdateLicenseHandler, a delegate taking no arguments and returning nothing.
 */
namespace ObtaVio
{
    public delegate void UpdateLicenseHandler();
}
