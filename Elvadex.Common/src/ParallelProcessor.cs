/*
 * Runs a supplied DoWork over queued items on one thread per logical processor and gathers the
 * results. The constructor starts the workers at once. Callers then PutWork items, call
 * WaitForFinishAndStop to close the queue and join every thread, and read GetResults last. Workers
 * share the two BlockingCollections, so results arrive in completion order, not input order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Elvadex.Common
{
    public class ParallelProcessor<T,V>
    {
        private readonly IDoWorkInterface<T,V> _doWorkInterface;
        private readonly List<Thread> _workerThreads = new List<Thread>();
        private readonly BlockingCollection<T> _workQueue = new BlockingCollection<T>();
        private readonly BlockingCollection<V> _resultsQueue = new BlockingCollection<V>();

        /// <summary>
        /// These are foreground threads, so the process stays alive until WaitForFinishAndStop lets
        /// them end. The apartment state must be set before Start.
        /// </summary>
        public ParallelProcessor(IDoWorkInterface<T, V> doWorkInterface, ApartmentState apartmentState = ApartmentState.MTA)
        {
            _doWorkInterface = doWorkInterface;
            int numberOfProcessors = System.Environment.ProcessorCount;
            for (int i = 0; i < numberOfProcessors; i++)
            {
                Thread t = new Thread(new Worker(this).Run);
                _workerThreads.Add(t);
                t.SetApartmentState(apartmentState);
                t.Start();
            }
        }

        public void PutWork(T work)
        {
            _workQueue.Add(work);
        }

        public void WaitForFinishAndStop()
        {
            // After CompleteAdding, PutWork throws InvalidOperationException; workers drain the
            // remaining items, then exit.
            _workQueue.CompleteAdding();
            foreach (Thread thread in _workerThreads)
            {
                thread.Join();
            }
        }

        public List<V> GetResults()
        {
            // Copies a snapshot; called before the workers finish, it can miss results.
            return new List<V>(_resultsQueue);
        }

        private class Worker
        {
            private readonly ParallelProcessor<T,V> _parallelProcessor;
            /// <summary>
            /// Static per closed generic type, so Ids keep counting across processors with the same
            /// T and V: two processors on four cores give 1–4, then 5–8.
            /// </summary>
            private static int _id;
            public readonly int Id;

            public Worker(ParallelProcessor<T,V> parallelProcessor)
            {
                _parallelProcessor = parallelProcessor;
                Id = ++_id;
            }

            public void Run()
            {
                while (!_parallelProcessor._workQueue.IsCompleted)
                {
                    try
                    {
                        // Take blocks while the queue is empty. Once adding is completed and the
                        // queue runs dry, it throws InvalidOperationException, which is caught so
                        // the loop re-checks IsCompleted and ends.
                        T work = _parallelProcessor._workQueue.Take();
                        if (work != null)
                        {
                            V processResult = _parallelProcessor._doWorkInterface.DoWork(work);
                            if (processResult != null)
                            {
                                // With V = object, a returned List<object> is flattened into
                                // separate results.
                                if (processResult is IEnumerable<V> values)
                                {
                                    foreach (var v in values)
                                    {
                                        _parallelProcessor._resultsQueue.Add(v);
                                    }
                                }
                                else
                                {
                                    _parallelProcessor._resultsQueue.Add(processResult);
                                }
                            }
                        }
                    }
                    catch (InvalidOperationException)
                    {

                    }
                }
            }
        }
    }
}
