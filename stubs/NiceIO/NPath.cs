// Stand-in for NiceIO's NPath: holds a path string and gives it back.
namespace NiceIO
{
    public class NPath
    {
        private readonly string _path;

        public NPath(string path)
        {
            _path = path;
        }

        public override string ToString()
        {
            return _path;
        }
    }
}
