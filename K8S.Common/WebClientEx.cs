/*
 * Extends WebClient so that each request it creates gets TimeOut, in milliseconds, through the
 * GetWebRequest override.
 */
using System;
using System.Net;

namespace K8S.Common
{
  internal class WebClientEx:WebClient
  {
    /// <summary>
    /// Applied to every request this client makes.
    /// </summary>
    private int timeOut = 15000;
    public int TimeOut
    {
      get { return timeOut; }
      set { timeOut = value; }
    }

    private long contentLength;

    public long ContentLength
    {
      get { return contentLength; }
      set { contentLength = value; }
    }

    protected override WebRequest GetWebRequest(Uri address)
    {
      WebRequest request = base.GetWebRequest(address);
      // Set as each request is created, so changing TimeOut affects only requests made afterwards.
      request.Timeout = timeOut;
      return request;
    }

  }
}
