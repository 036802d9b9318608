/*
 * Contract with one parameterless method, GetUri, that returns nothing.
 */
namespace dorvoVel.Core
{
  internal interface IWebInterface
    {
      void GetUri();
    }
}
