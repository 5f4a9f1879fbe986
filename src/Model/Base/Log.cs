/*
 * Writes a tagged line to standard error for each of the three levels; nothing goes to standard
 * output.
 */
using System;

namespace ETModel
{
    public static class Log
    {
        public static void Info(string msg) => Console.Error.WriteLine($"[INFO] {msg}");

        public static void Warning(string msg) => Console.Error.WriteLine($"[WARN] {msg}");

        public static void Error(string msg) => Console.Error.WriteLine($"[ERROR] {msg}");
    }
}
