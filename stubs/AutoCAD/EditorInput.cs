// Stand-in for AutoCAD: the command line, read from standard input and written to standard output.
using System;

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        public void WriteMessage(string message)
        {
            Console.Write(message);
        }

        public PromptResult GetString(string prompt)
        {
            return GetString(new PromptStringOptions(prompt));
        }

        /// <summary>
        /// Shows the prompt and takes the next line of standard input as the answer; the end of
        /// the input answers with an empty string. Unless spaces are allowed, a space ends the
        /// answer, as in AutoCAD, and the rest of the line is dropped.
        /// </summary>
        public PromptResult GetString(PromptStringOptions options)
        {
            Console.Write(options.Message);
            string answer = Console.ReadLine() ?? "";
            if (!options.AllowSpaces && answer.Contains(" "))
                answer = answer.Substring(0, answer.IndexOf(' '));
            Console.WriteLine(answer);
            return new PromptResult(answer);
        }
    }

    public class PromptStringOptions
    {
        public PromptStringOptions(string message)
        {
            Message = message;
        }

        public string Message { get; }

        public bool AllowSpaces { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(string stringResult)
        {
            StringResult = stringResult;
        }

        public string StringResult { get; }
    }
}
