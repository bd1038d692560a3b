/*
 * Contract for an order line that exposes the m_unicode string and a TC_DrawLine method.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TechLine.Components;
using System.Windows.Ink;
using TechLine.Controller;
using TechLine.Container;
using TechLine.Components.Base;

namespace TechLine.DrawLine
{
    public interface OrderLineInterface
    {
        String m_unicode { get; }
        void TC_DrawLine();
    }
}
