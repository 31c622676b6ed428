/*
 * Contract for a service that implementations start and stop on request.
 */
namespace AllertaMeteo.Service
{
    public interface IServiceTask
    {
        void StartService();
        void StopService();
    }
}
