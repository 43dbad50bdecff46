/*
 * Covers the request parsing and response writing that the providers build on, plus the
 * managed-mode switch. DocumentParser.DecodeRequestDirectives turns a siam document into a list of
 * directives of one asked type and a rollback flag, and reports OK or Failure through its return
 * value. The response classes collect item responses, and toXml writes them under a root that
 * carries the given document code. The managed-mode test flips State through
 * SetComponentManagedMode and then reads State.IsManaged from a separate process, which shows the
 * value persists beyond this process. A finally block resets that value.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using com.hp.siam;
using com.hp.siam.models;
using Xunit;

namespace Tests
{
    /// <summary>The rules the providers rest on: request parsing, response writing, managed mode.</summary>
    public class FrameworkTests
    {
        private readonly DocumentParser parser = new DocumentParser();

        [Fact]
        public void ParserDecodesDirectivesOfTheAskedTypeInDocumentOrder()
        {
            // Rollback true sets the out flag. The get list keeps document order, so B comes
            // before A.
            Assert.Equal(DocumentDispositionCode.OK, parser.DecodeRequestDirectives(
                "<siam rollback='true'><get name='B'/><get name='A'/></siam>", out List<SiamDirective> gets, out bool rollback, SiamRequestDirectiveType.get));
            Assert.True(rollback);
            Assert.Equal(new[] { "B", "A" }, gets.Cast<SiamGet>().Select(g => g.Name));

            Assert.Equal(DocumentDispositionCode.OK, parser.DecodeRequestDirectives(
                "<siam><put name='N' value='V'><beam name='N2' value='V2' auth='A'/></put><put name='M' value='W'/></siam>",
                out List<SiamDirective> puts, out rollback, SiamRequestDirectiveType.PUT));
            // Without a rollback attribute the flag comes back false.
            Assert.False(rollback);
            var first = (SiamPut)puts[0];
            Assert.Equal(new[] { "N", "V", "N2", "V2", "A" }, new[] { first.Name, first.Value, first.BeamParams.Single().Name, first.BeamParams[0].Value, first.BeamParams[0].AuthString });
            // A put without beam children gets an empty BeamParams list, not null.
            Assert.Empty(((SiamPut)puts[1]).BeamParams);

            Assert.Equal(DocumentDispositionCode.OK, parser.DecodeRequestDirectives(
                "<siam><exec method='M'><param name='P' value='1'/><param name='Q' value='2'/></exec></siam>",
                out List<SiamDirective> execs, out rollback, SiamRequestDirectiveType.EXEC));
            var exec = (SiamExec)execs.Single();
            // Parameters keep document order, here P then Q.
            Assert.Equal(new[] { "M", "P", "Q", "2" }, new[] { exec.Method, exec.Parameters[0].Name, exec.Parameters[1].Name, exec.Parameters[1].Value });
            Assert.Equal(2, exec.Parameters.Count);
        }

        [Theory]
        [InlineData("get name='A'")]                                           // not XML
        [InlineData("<request><get name='A'/></request>")]                     // not a request document
        [InlineData("<siam rollback='maybe'><get name='A'/></siam>")]          // rollback no boolean
        [InlineData("<siam><get name='A'/><put name='B' value='1'/></siam>")]  // a directive of another type
        public void ParserFailsOnTextThatIsNoGetRequest(string text)
        {
            // Each case fails through the return code, not through an exception. The last case
            // shows that one directive of another type fails the whole document, even next to a
            // valid get.
            Assert.Equal(DocumentDispositionCode.Failure, parser.DecodeRequestDirectives(text, out _, out _, SiamRequestDirectiveType.GET));
        }

        [Fact]
        public void ResponsesWriteTheirItemsAndLeaveOutMissingAttributes()
        {
            var get = new SiamGetResponse();
            get.responses.Add(new SiamGetItemResponse { Code = 0, Name = "A", Value = "1", Info = "Success", InterpretAs = "int", Subcode = 0, SubcodeInfo = "none" });
            get.responses.Add(new SiamGetItemResponse { Code = 3, Name = "B", Info = "Invalid property" });
            // toXml returns the document code it was given and writes it as the root code
            // attribute, which is 1 for Failure.
            Assert.Equal(DocumentDispositionCode.Failure, get.toXml(DocumentDispositionCode.Failure, out string xml));
            XElement doc = XElement.Parse(xml);
            Assert.Equal("1", (string)doc.Attribute("code"));
            Assert.Equal(new[] { "name=A", "code=0", "value=1", "info=Success", "interpretAs=int", "subcode=0", "subcodeInfo=none" },
                doc.Elements("get").First().Attributes().Select(a => a.Name + "=" + a.Value));
            // Attributes come out in the order name, code, value, info, interpretAs, subcode,
            // subcodeInfo, and only those that were set appear. A's subcode of 0 is written, while
            // B, which set none, has no subcode, value or interpretAs.
            Assert.Equal(new[] { "name=B", "code=3", "info=Invalid property" }, doc.Elements("get").Last().Attributes().Select(a => a.Name + "=" + a.Value));

            var put = new SiamPutResponse();
            put.responses.Add(new SiamPutItemResponse { Code = 6, Name = "N", Info = "Failed", Subcode = 7, SubcodeInfo = "x" });
            put.toXml(DocumentDispositionCode.OK, out xml);
            // The exact string fixes the attribute order, the double quotes and the space before
            // the self-closing slash. OK writes code 0.
            Assert.Equal("<siam code=\"0\"><put name=\"N\" code=\"6\" info=\"Failed\" subcode=\"7\" subcodeInfo=\"x\" /></siam>", xml);

            var exec = new SiamExecResponse();
            exec.responses.Add(new SiamExecResponseMethodItem { Code = 2, Method = "M", Info = "Unknown method" });
            exec.toXml(DocumentDispositionCode.OK, out xml);
            Assert.Equal("<siam code=\"0\"><exec method=\"M\" code=\"2\" info=\"Unknown method\" /></siam>", xml);
        }

        private static SiamExec ManagedModeExec(string value)
        {
            var exec = new SiamExec { Method = "SetComponentManagedMode" };
            // A null value leaves out the managed parameter altogether.
            if (value != null)
                exec.Parameters.Add(new SiamExecParameter { Name = "managed", Value = value });
            return exec;
        }

        /// <summary>What a later process (Mono's csharp) reads through State.IsManaged.</summary>
        private static string IsManagedInLaterProcess()
        {
            string providers = new System.Uri(typeof(State).Assembly.CodeBase).LocalPath;   // not the shadow copy
            // The separate csharp process loads the same assembly and prints the bool, so its
            // output is True or False.
            var start = new ProcessStartInfo("csharp", "-r:\"" + providers + "\" -e \"print(com.hp.siam.State.IsManaged);\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd().Trim();
                // Reading all output before WaitForExit keeps a full stdout pipe from blocking the
                // child while the test waits for it to exit.
                p.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void ManagedModeOutlivesTheProcessAndEndsDirectWrites()
        {
            try
            {
                Assert.True(State.managedMode.SetComponentManagedMode(ManagedModeExec("true"), "corr-1"));
                Assert.False(State.IsI1Allowed);
                // True in a new process shows the managed state is stored outside this process,
                // not only in a static field.
                Assert.Equal("True", IsManagedInLaterProcess());

                Assert.True(State.managedMode.SetComponentManagedMode(ManagedModeExec("false"), "corr-1"));
                Assert.True(State.IsI1Allowed);
                Assert.Equal("False", IsManagedInLaterProcess());
            }
            finally
            {
                // Resetting in finally keeps a persisted managed state from reaching later tests
                // when an assertion fails.
                State.IsManaged = false;
            }
        }
    }
}
