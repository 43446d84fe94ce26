/// <summary>
/// Implemented by BackgroundMethodHandler, whose implementation runs the current BackgroundMethod's
/// DoWork.
/// </summary>
public interface IBackgroundWorkerHelper
{
    void BackgroundWorker_MainWork_BackgroundThread();
}
