// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

/// <summary>
/// Plain HTTP answers: the status goes both in the status line and in a STATUS header, which is
/// what the client reads.
/// </summary>
static class Http
{
    public static void Answer(HttpListenerContext context, int status, string body, string contentType = "text/plain")
    {
        HttpListenerResponse response = context.Response;
        response.StatusCode = status;
        if (status == 600)
            response.StatusDescription = "Upgrade Required";
        response.Headers["STATUS"] = status.ToString();
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        response.ContentType = contentType + "; charset=utf-8";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
        response.Close();
    }

    /// <summary>
    /// The fields of a form POST (application/x-www-form-urlencoded).
    /// </summary>
    public static Dictionary<string, string> Form(HttpListenerRequest request)
    {
        string body;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            body = reader.ReadToEnd();
        var fields = new Dictionary<string, string>();
        foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] kv = pair.Split('=', 2);
            fields[Uri.UnescapeDataString(kv[0].Replace('+', ' '))] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : string.Empty;
        }
        return fields;
    }
}
