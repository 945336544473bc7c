using System.Collections.Generic;

/// <summary>
/// The sessions loaded so far, those of the patients selected during this run.
/// </summary>
public class SessionManager
{
    public List<Session> Sessions;

    public SessionManager()
    {
        Sessions = new List<Session>();
    }

    /// <summary>
    /// Called from the session loader thread: a session that failed to load (null) or is already
    /// held is not added.
    /// </summary>
    public void AddSession(Session session)
    {
        if (session == null)
            return;

        lock (Sessions)
        {
            if (!Sessions.Contains(session))
            {
                Sessions.Add(session);
            }
        }
    }
}
