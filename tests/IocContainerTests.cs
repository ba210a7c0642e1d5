/*
 * Tests the Ninject-backed container through a fresh instance per test, disposed by its using
 * block. One test resolves an interface whose implementation mixes a caller-supplied constructor
 * argument with bound and unbound dependencies. The other checks that named bindings keep their
 * own lifetimes (singleton, per request or a fixed instance) and that name lookups report bound
 * and unbound names.
 */
using System;
using Common.Utilities.IocClasses;
using Xunit;

namespace RCM.Tests
{
    /// <summary>
    /// The container behind Common.Utilities.Ioc.Container, used directly so no static state leaks
    /// between tests.
    /// </summary>
    public class IocContainerTests
    {
        internal interface IClock { }

        internal class Clock : IClock { }

        internal class Formatter
        {
            public string Format(string name) { return $"Hello {name}"; }
        }

        internal interface IGreeter { string Greet(); }

        internal class Greeter : IGreeter
        {
            private readonly string _name;
            private readonly Formatter _formatter;
            public IClock Clock { get; }

            public Greeter(string name, IClock clock, Formatter formatter, Clock extra)
            {
            }

            /// <summary>
            /// The attribute picks this constructor over the four-parameter one above, which
            /// assigns nothing; if that one were used, Greet would dereference a null formatter.
            /// </summary>
            [Ninject.Inject]
            public Greeter(string name, IClock clock, Formatter formatter)
            {
                _name = name;
                Clock = clock;
                _formatter = formatter;
            }

            public string Greet() { return _formatter.Format(_name); }
        }

        [Fact]
        public void ResolvesBoundInterfaceWithConstructorArguments()
        {
            using (var container = new NinjectIocContainer())
            {
                container.Bind<IClock, Clock>();
                container.Bind<IGreeter, Greeter>();
                var arguments = new ConstructorArguments();
                // The argument is keyed by the constructor parameter's name, so only the string
                // parameter takes it and the rest still come from the container.
                arguments.Parameters.Add("name", "Ann");

                var greeter = (Greeter)container.Get<IGreeter>(arguments);

                // name comes from the arguments, IClock from its binding, Formatter is created
                // unbound, through the [Inject] constructor.
                Assert.Equal("Hello Ann", greeter.Greet());
                Assert.IsType<Clock>(greeter.Clock);
                // No binding carries the name Other, so the lookup throws, and its message quotes
                // the requested name.
                var missing = Assert.Throws<InvalidOperationException>(() => container.Get<IGreeter>("Other"));
                Assert.Contains("\"Other\"", missing.Message);
            }
        }

        [Fact]
        public void NamedBindingsKeepTheirOwnLifetime()
        {
            using (var container = new NinjectIocContainer())
            {
                container.Bind<IClock, Clock>(IocBindingType.Singleton, "Shared");
                // With no binding type given, this binding yields a new Clock on each request,
                // which the NotSame check below relies on.
                container.Bind<IClock, Clock>("Fresh");
                var direct = new Clock();
                container.BindDirect<IClock>(direct, "Direct");

                Assert.Same(container.Get<IClock>("Shared"), container.Get<IClock>("Shared"));
                Assert.NotSame(container.Get<IClock>("Fresh"), container.Get<IClock>("Fresh"));
                Assert.Same(direct, container.Get<IClock>("Direct"));
                Assert.True(container.IsBoundByName<IClock>("Fresh"));
                Assert.True(container.IsNotBoundByName<IClock>("Other"));
            }
        }
    }
}
