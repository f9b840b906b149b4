// Stand-in for the host game's UI assemblies: components that keep their children and texts, a
// button that can be clicked, and the fleet inspector that keeps the panels added to it. Nothing
// is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mafi.Core.Input;
using Mafi.Core.World;
using Mafi.Localization;
using Mafi.Unity.UiToolkit.Component;

namespace Mafi.Unity.Ui
{
    public sealed class UiContext
    {
        public UiContext(InputScheduler inputScheduler) => InputScheduler = inputScheduler;

        public InputScheduler InputScheduler { get; }
    }
}

namespace Mafi.Unity.Ui.Inspectors
{
    public sealed class TravelingFleetInspector
    {
        private readonly List<UiComponent> m_panels = new();

        // Not inlined, so a patch of the constructor runs wherever it is called.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TravelingFleetInspector(UiContext context, BattleShip entity)
        {
            Context = context;
            Entity = entity;
        }

        public UiContext Context { get; }
        public BattleShip Entity { get; }
        public IReadOnlyList<UiComponent> Panels => m_panels;

        public void AddPanel(UiComponent[] panels) => m_panels.AddRange(panels);
    }
}

namespace Mafi.Unity.UiToolkit.Component
{
    public abstract class UiComponent : IEnumerable<UiComponent>
    {
        private readonly List<UiComponent> m_children = new();

        public IReadOnlyList<UiComponent> Children => m_children;

        public void Add(UiComponent child) => m_children.Add(child);

        public IEnumerator<UiComponent> GetEnumerator() => m_children.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Column : UiComponent
    {
        public Column(string? name, string? className) { }

        /// <summary>Lets a collection initializer set up the column itself.</summary>
        public void Add(Action<Column> setup) => setup(this);
    }

    public class Row : UiComponent
    {
        public Row(Library.Px gap) { }
    }

    public class ButtonText : UiComponent
    {
        private readonly Action m_onClick;

        public ButtonText(LocStrFormatted text, Action onClick)
        {
            Text = text;
            m_onClick = onClick;
        }

        public LocStrFormatted Text { get; }

        public void Click() => m_onClick();
    }
}

namespace Mafi.Unity.UiToolkit.Library
{
    public readonly record struct Px(int Value);

    public class Label : UiComponent
    {
        public Label(LocStrFormatted text) => Text = text;

        public LocStrFormatted Text { get; }
    }

    /// <summary>Layout settings; with nothing drawn they change nothing.</summary>
    public static class UiExtensions
    {
        public static Px pt(this int value) => new(value);

        public static T Gap<T>(this T component, Px gap) where T : UiComponent => component;

        public static T AlignSelfCenter<T>(this T component) where T : UiComponent => component;

        public static T MinWidth<T>(this T component, Px width) where T : UiComponent => component;
    }
}
