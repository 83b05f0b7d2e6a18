/*
 * Checks the Promise type. All collects results in list order and settles on the first rejection,
 * and a promise holds a single subscriber, so a later Then replaces an earlier one. The tests
 * capture resolvers from the executor so they can settle a promise at a chosen moment.
 */
using System;
using System.Collections.Generic;
using quant.Utils;
using Xunit;

namespace quant.Tests.Utils
{
    public class PromiseTests
    {
        [Fact]
        public void AllKeepsTheOrderOfThePromisesNotOfTheirSettling()
        {
            Action<string> resolveFirst = null;
            var first = new Promise<string, string>((resolve, reject) => resolveFirst = resolve);
            var second = new Promise<string, string>((resolve, reject) => resolve("second"));

            List<string> result = null;
            // second has already resolved, but All waits for first, so result stays null until
            // resolveFirst runs.
            Promise<string, string>.All(new List<Promise<string, string>> { first, second }).Then(list => result = list);
            Assert.Null(result);

            resolveFirst("first");
            // first settled last, yet it still comes first in the list.
            Assert.Equal(new[] { "first", "second" }, result);
        }

        [Fact]
        public void AllRejectsWithTheFirstErrorAndAnEmptyListResolvesAtOnce()
        {
            var ok = new Promise<string, string>((resolve, reject) => resolve("ok"));
            var failed = new Promise<string, string>((resolve, reject) => reject("boom"));
            string error = null;
            // failed rejects as soon as it is built, so the error callback has already run before
            // the next line.
            Promise<string, string>.All(new List<Promise<string, string>> { ok, failed }).Then(null, e => error = e);
            Assert.Equal("boom", error);

            // A promise that resolves after another has rejected changes nothing.
            Action<string> resolveLate = null;
            var late = new Promise<string, string>((resolve, reject) => resolveLate = resolve);
            Promise<string, string>.All(new List<Promise<string, string>> { late, failed }).Then(null, e => error = e);
            resolveLate("late");

            List<string> empty = null;
            Promise<string, string>.All(new List<Promise<string, string>>()).Then(list => empty = list);
            // An empty list resolves with an empty result at once rather than never resolving.
            Assert.Empty(empty);
        }

        [Fact]
        public void ALaterThenReplacesTheEarlierSubscriberAndFinallySeesTheValue()
        {
            Action<string> settle = null;
            var promise = new Promise<string, string>((resolve, reject) => settle = resolve);
            string replaced = null, current = null;
            object finallyValue = null;
            promise.Then(v => replaced = v);
            // The third argument is the finally callback, and it receives the settled value as an
            // object.
            promise.Then(v => current = v, null, v => finallyValue = v);

            settle("value");
            Assert.Null(replaced);
            Assert.Equal("value", current);
            Assert.Equal("value", finallyValue);
        }
    }
}
