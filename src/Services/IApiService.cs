/*
 * IApiService<T> hands out an API object of type T for a Fusillade priority; the priority is
 * UserInitiated when the caller omits it.
 */
using Fusillade;

namespace CalvoLia.Services
{
    public interface IApiService<T>
    {
        T GetApi(Priority priority = Priority.UserInitiated);
    }
}
