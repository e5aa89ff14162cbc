/*
 * Start and stop contract shared by the timer and worker services.
 */
namespace WSJobService.Service
{
    public interface IService
    {
        void Start();
        void Stop();
    }
}
