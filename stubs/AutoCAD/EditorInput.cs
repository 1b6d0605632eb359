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

        /// <summary>
        /// Shows the prompt and takes the next line of standard input as the answer; the end of
        /// the input answers with an empty string.
        /// </summary>
        public PromptResult GetString(string prompt)
        {
            Console.Write(prompt);
            string answer = Console.ReadLine() ?? "";
            Console.WriteLine(answer);
            return new PromptResult(answer);
        }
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
