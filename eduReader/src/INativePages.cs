namespace eduReader
{
    public interface INativePages
    {
        /// <param name="filePath"></param>
        /// <param name="callerName">This is the xamarin page seeking to open the video</param>
        void StartActivityInAndroid(string filePath,string callerName);
    }
}
