// Example: runs VerificationService's Ping, VerifyInvoice and CommitInvoice through the engine loop against
// the invoice verifier that the host map names (invoices.example, by default the stand-in servers on
// http://127.0.0.1:5080) and prints what each callback got. The verifier refuses every invoice.
using System;
using System.Collections;
using UnityEngine;

namespace Verification
{
    /// <summary>
    /// Runs the three calls in order as one coroutine, so each call starts only after the one
    /// before it has finished.
    /// </summary>
    class Runner : MonoBehaviour
    {
        /// <summary>
        /// Set only after CommitInvoice's yield returns; Main polls it between engine frames to
        /// know when to stop.
        /// </summary>
        public bool done;

        public IEnumerator Run()
        {
            Console.WriteLine("== Ping");
            yield return VerificationService.Ping();

            Console.WriteLine("== VerifyInvoice");
            // Stays -1 if the VerifyInvoice callback never runs or gets neither data nor an error.
            long invoiceId = -1;
            var request = new VerifyRequestData
            {
                platform = VerificationService.GetPlatform(RuntimePlatform.Android),
                store = VerificationService.GetStore(RuntimePlatform.Android, "gems_pack_1"),
                product_id = "gems_pack_1",
                transaction_id = "GPA.example.1",
                receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"GPA.example.1\"}"
            };
            yield return VerificationService.VerifyInvoice((data, error, status) =>
            {
                Console.WriteLine("VerifyInvoice callback: status = " + status);
                if (data != null) Console.WriteLine("  data: " + data.Serialize().ToJson());
                if (error != null) Console.WriteLine("  error: invoice " + error.invoice_id + ", " + error.error.code + ": " + error.error.description);
                // The error's invoice_id wins over data's, so an invoice that was refused still
                // gets its id passed to CommitInvoice.
                invoiceId = error != null ? error.invoice_id : data != null ? data.invoice_id : -1;
            }, request);

            Console.WriteLine("== CommitInvoice " + invoiceId);
            // The long id is narrowed to int here, and a -1 from above is passed on unchanged.
            yield return VerificationService.CommitInvoice(status => Console.WriteLine("CommitInvoice callback: status = " + status), (int)invoiceId);
            done = true;
        }
    }

    static class Program
    {
        static int Main()
        {
            var runner = new GameObject("Verification").AddComponent<Runner>();
            runner.StartCoroutine(runner.Run());
            // Gives exit code 0 only when RunUntil reports that done was seen within its limit;
            // otherwise the message below is printed and the code is 1.
            if (EngineLoop.RunUntil(() => runner.done, 60f)) return 0;
            Console.WriteLine("The example didn't finish: is the invoice verifier stand-in running?");
            return 1;
        }
    }
}
