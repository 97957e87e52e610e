using System;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using Jint;
using Xunit;

namespace RotaInstaller.Tests
{
    public class CustomerDisplayTests
    {
        // A bare stand-in for the few browser objects the page's script touches; timers run only when the test says so.
        private const string BrowserStandIn = @"
            var els = {}, timers = [];
            var window = { location: { host: '' } };
            var console = { log: function () {}, error: function () {} };
            var document = { getElementById: function (id) {
                return els[id] || (els[id] = { style: {}, active: false, classList: {
                    add: function () { els[id].active = true; }, remove: function () { els[id].active = false; } } });
            } };
            function WebSocket(url) {}
            function setTimeout(f) { timers.push(f); return timers.length; }
            function clearTimeout(t) { if (t) timers[t - 1] = null; }";

        [Fact]
        public void CartArrivingSoonAfterPaymentSuccessStaysOnScreen()
        {
            var engine = new Engine();
            // Must run before the page script so that document, WebSocket and setTimeout already
            // exist when the script loads.
            engine.Execute(BrowserStandIn);
            engine.Execute(PageScript());
            // Sends a payment success, then a cart update, and only then runs every queued timer;
            // timers cleared in between are null and are skipped.
            engine.Execute(@"
                socket.onmessage({ data: JSON.stringify({ type: 'payment_success', total: 10, currency: 'TL' }) });
                socket.onmessage({ data: JSON.stringify({ type: 'cart_update', currency: 'TL',
                    products: [{ name: 'Ekmek', price: 12.5, quantity: 1, weight: null }] }) });
                timers.forEach(function (f) { if (f) f(); });");

            // So the timers left by the success message must not have hidden the main view once
            // the cart had arrived.
            Assert.Equal("flex", engine.Evaluate("document.getElementById('main-view').style.display").AsString());
            Assert.Equal("none", engine.Evaluate("document.getElementById('idle-view').style.display").AsString());
        }

        // The page is a string constant in MainWindow, read from the dll's metadata since WPF's types do not load here.
        private static string PageScript()
        {
            using var pe = new PEReader(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "RotaInstaller.dll")));
            MetadataReader metadata = pe.GetMetadataReader();
            foreach (FieldDefinitionHandle handle in metadata.FieldDefinitions)
            {
                FieldDefinition field = metadata.GetFieldDefinition(handle);
                if (metadata.GetString(field.Name) != "CustomerDisplayHtml") continue;
                // The field's default value is the string constant, stored as UTF-16 bytes, so
                // reading the blob's whole length yields the full HTML.
                BlobReader blob = metadata.GetBlobReader(metadata.GetConstant(field.GetDefaultValue()).Value);
                string html = blob.ReadUTF16(blob.Length);
                // Takes the text between the first <script> and the first </script>: for
                // "<script>x</script>", start is 8, the end index is 9, and the result is "x".
                int start = html.IndexOf("<script>") + "<script>".Length;
                return html.Substring(start, html.IndexOf("</script>") - start);
            }
            // Reached only when no field in the dll is named CustomerDisplayHtml.
            throw new InvalidOperationException("CustomerDisplayHtml not found");
        }
    }
}
