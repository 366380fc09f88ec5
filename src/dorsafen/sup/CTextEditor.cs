using System;
using System.IO;
using System.Text;

namespace dorsafen.sup
{
    /// <summary>
    /// Reads or replaces a whole text file in one call, capped at MAX_FILE_SIZE bytes; failures are
    /// reported through Error rather than thrown.
    /// </summary>
    public class CTextEditor
    {
        // maximum file size is set to 1Mb
        private const int MAX_FILE_SIZE = 1048576;


        private string _error;
        public string Error
        {
            get
            {
                return _error;
            }
        }

        // privates
        string _path;
        // File text encoding (UTF-8 or ASCII)
        Encoding _fileEncoding;

        // public setters
        public Encoding FileEncoding
        {
            set
            {
                _fileEncoding = value;
            }
        }

        /// <summary>
        /// reads and writes text of a file
        /// </summary>
        /// <param name="path"> file path</param>
        public CTextEditor(string path)
        {
            _path = path;
            // ASCII is the default until FileEncoding is set; non-ASCII characters would not
            // survive a round trip under it.
            _fileEncoding = System.Text.Encoding.ASCII;
        }

        /// <summary>
        /// Writes string bytes into the file
        /// </summary>
        /// <param name="text"> input text</param>
        public bool WriteFile(string text)
        {
            bool ret;

            // checking the file size
            long len = _fileEncoding.GetByteCount(text);

            // Strictly less than: a text of exactly 1048576 bytes is rejected.
            if (len < MAX_FILE_SIZE)
            {
                // write the text into the file
                try
                {
                    File.WriteAllText(_path, text, _fileEncoding);
                    _error = string.Empty;
                    ret = true;
                }
                catch (Exception)
                {
                    _error = "Can not write";
                    ret = false;
                }
            }
            else
            {
                _error = "Maximum file size must be 1 MB";
                return false;
            }
            // On success Error is reset to empty, so a stale message from an earlier call does not
            // remain.
            return ret;
        }

        /// <summary>
        /// Reads string bytes from the file
        /// </summary>
        /// <param name="text"> output text</param>
        public bool ReadFile(out string text)
        {
            text = string.Empty;
            bool ret;

            // check if the file exists
            if (File.Exists(_path))
            {
                // check the file size
                FileInfo fInfo = new FileInfo(_path);
                // This checks the on-disk byte length, including any byte-order mark, not the
                // decoded character count.
                long len = fInfo.Length;
                if (len < MAX_FILE_SIZE)
                {
                    // read the contents from the file
                    // and set text to the file content
                    try
                    {
                        text = File.ReadAllText(_path, _fileEncoding);
                        _error = string.Empty;
                        ret = true;
                    }
                    catch (Exception)
                    {
                        _error = "Can not read";
                        ret = false;
                    }
                }
                else
                {
                    _error = "Maximum file size must be 1 MB";
                    return false;
                }
            }
            else
            {
                _error = "File does not exist";
                return false;
            }
            return ret;
        }
    }
}
