/*
 * Turns each NUL-separated string from an observable into a sequence of records, emitting the
 * first field on its own before the remaining fields.
 */
namespace GitHub.Extensions {
    using GitHub.RepositoryConnections;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reactive.Threading.Tasks;

    static class RepositoryConnectionExtensions {

        /// <summary>
        /// For fields 3, M, a.txt, A and b.txt it emits [3], [M, a.txt], [A, b.txt]; empty fields
        /// are dropped, an odd leftover field comes out as a one-item list, and a string with no
        /// fields makes First throw.
        /// </summary>
        public static IObservable<IList<string>> SplitNameStatusOnFieldTerminators(this IObservable<string> observable) {
            return observable.SelectMany(x => {
                var split = x.Split(new char[] {'\0'}, StringSplitOptions.RemoveEmptyEntries);

                var count = split.First();

                return split.Skip(1).Buffer(2).ToObservable().StartWith(new List<string>() { count });
            });
        }

        /// <summary>
        /// Uses the same split, but splits every later field again on tabs, so the field "1 TAB a
        /// TAB b" becomes [1, a, b] after the one-item first array.
        /// </summary>
        public static IObservable<string[]> SplitDiffStasOnFieldTerminators(this IObservable<string> observable) {
            return observable.SelectMany(x => {
                var split = x.Split(new char[] {'\0'}, StringSplitOptions.RemoveEmptyEntries);
                var count = split.First();
                return split.Skip(1).Select(s => { return s.Split(new char[] {'\t' }, StringSplitOptions.RemoveEmptyEntries); }).ToObservable().StartWith(new string[][] { new string[] { count } });
            });
        }
    }
}
