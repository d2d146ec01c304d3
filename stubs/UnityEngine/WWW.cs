// Stand-in for the Unity engine: WWW, reading http(s) urls through HttpClient and file:// urls from disk.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient http = new HttpClient();
        readonly Task<byte[]> task;

        public WWW(string url) => task = url.StartsWith("file://") ? ReadFile(url.Substring(7)) : http.GetByteArrayAsync(url);

        static Task<byte[]> ReadFile(string path)
        {
            try { return Task.FromResult(File.ReadAllBytes(path)); }
            catch (Exception e) { return Task.FromException<byte[]>(e); }
        }

        public bool isDone => task.IsCompleted;
        public override bool keepWaiting => !isDone;
        public string error => task.IsFaulted ? task.Exception.InnerException.Message : null;
        public byte[] bytes => task.IsCompletedSuccessfully ? task.Result : null;

        // The texture takes the PNG's size and pixels.
        public void LoadImageIntoTexture(Texture2D texture) => texture.LoadPng(bytes);
    }
}
