/*
 * Registers a log callback in Awake. Every logged exception increments a per-instance counter and
 * is sent to analytics with its message, stack trace, type and the running count.
 */
using UnityEngine;

public class ExceptionHandler : MonoBehaviour
{
    int m_ExceptionCount = 0;

    void Awake()
    {
        Application.RegisterLogCallback(HandleException);
    }

    void HandleException(string condition, string stackTrace, LogType type)
    {
        if(type == LogType.Exception)
        {
            m_ExceptionCount++;
            SingletonPersistent<AnalyticsManager>.Instance.SendEvent("exception", condition, stackTrace, type.ToString(), "Count: " + m_ExceptionCount.ToString());
        }
    }
}
