/*
 * Main checks its arguments, then creates the native data object and registers one HostTarget per
 * name after the config path, plus a HostEventHandler. It builds the two parameter lists, hands
 * the config file's text to the data object and, once a status of 0 is reached, runs two command
 * batches and feeds it frames. Teardown releases the data object before the parameter lists and
 * the host objects whose tables it holds.
 */
using System;
using System.IO;
using System.Linq;
using Renlerix.Lyric.DataObject;

namespace Host
{
    /// <summary>
    /// Plays the graphics host: loads a data source configuration, shows its records in text
    /// targets that print themselves, and steps through them every second frame.
    /// It keeps two parameter lists, Application and Scene (a parameter per target), for a
    /// Parameters source. Usage: Host.exe [--configure] [--parameters] CONFIG-FILE TARGET...
    /// </summary>
    internal static unsafe class Program
    {
        private static int Main(string[] args)
        {
            // Flags are matched exactly and may appear anywhere among the arguments.
            bool configure = args.Contains("--configure");
            bool parameters = args.Contains("--parameters");
            // Every argument beginning with "--" is dropped here, known or not, so "Host.exe --x
            // app.cfg Title" leaves rest = [app.cfg, Title].
            string[] rest = args.Where(arg => !arg.StartsWith("--")).ToArray();
            // A config path and at least one target are needed; exit code 2 marks bad usage, 1 a
            // source that did not open, 0 success.
            if (rest.Length < 2)
            {
                Console.Error.WriteLine("usage: Host.exe [--configure] [--parameters] CONFIG-FILE TARGET...");
                return 2;
            }

            NativeDataObject* data = Module1.DataObjectCreate();
            HostTarget[] targets = rest.Skip(1).Select(name => new HostTarget(name, Console.Out)).ToArray();
            HostEventHandler handler = new HostEventHandler(Console.Out);
            foreach (HostTarget target in targets)
                Module1.DataObjectAddTarget(data, target.Pointer);
            Module1.DataObjectSetEventHandler(data, handler.Pointer);

            NativeParameterList* application = Module1.ParameterListCreate();
            NativeParameterList* scene = Module1.ParameterListCreate();
            // Application holds one Configuration entry with the config path; Scene gets one entry
            // per target whose key and value are both its name, e.g. Title = Title.
            AddParameter(application, "Configuration", rest[0]);
            foreach (HostTarget target in targets)
                AddParameter(scene, target.Name, target.Name);
            Module1.DataObjectSetParameterProvider(data, application, scene);
            if (parameters)
                Module1.DataObjectShowParametersDialog(application, scene);

            int status;
            // The wide string lives only for the SetConfig call and is freed when the using block
            // ends.
            using (HostString config = new HostString(File.ReadAllText(rest[0])))
                status = Module1.DataObjectSetConfig(data, config.Pointer);
            // Open is tried only with --configure and only when Configure returns 0; otherwise
            // status stays the SetConfig result.
            if (configure && Module1.DataObjectConfigure(data) == 0)
                status = Module1.DataObjectOpen(data);

            if (status == 0)
            {
                // Each batch packs three commands into slots 0 to 2, with NoCommand in slot 3; the
                // second batch passes interval 2 where the first passes 0.
                Module1.DataObjectExecute(data, HostTable.Commands(LyricCommandId.MoveFirst, LyricCommandId.Update, LyricCommandId.Display), 0);
                Module1.DataObjectExecute(data, HostTable.Commands(LyricCommandId.MoveNext, LyricCommandId.Update, LyricCommandId.Display), 2);
                for (int frame = 1; frame <= 6; frame++)
                    Module1.DataObjectSetFrame(data, frame);
                Module1.DataObjectSetFrame(data, -1);
                Module1.DataObjectClose(data);
            }
            else
            {
                Console.Error.WriteLine("error: the data source of " + rest[0] + " does not open");
            }

            Module1.DataObjectRelease(data);
            Module1.ParameterListRelease(application);
            Module1.ParameterListRelease(scene);
            foreach (HostTarget target in targets)
                target.Dispose();
            handler.Dispose();
            return status == 0 ? 0 : 1;
        }

        private static void AddParameter(NativeParameterList* list, string key, string value)
        {
            // Fixed pins both strings for the call; .NET keeps a NUL after a string's characters,
            // so the callee can read each pointer up to that NUL.
            fixed (char* keyChars = key, valueChars = value)
                Module1.ParameterListAdd(list, (ushort*)keyChars, (ushort*)valueChars);
        }
    }
}
