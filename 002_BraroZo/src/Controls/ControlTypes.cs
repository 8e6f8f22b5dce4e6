/*
 * Small shared building blocks for the controls. There is a one-value event argument type whose
 * Invoke extension does nothing when no one subscribes, and a typed GetValue for bindable
 * properties. Immutable row and option records read their colours and margins from the app-wide
 * BaseControl whenever those are accessed. Classifier nodes test ancestry by comparing
 * dot-separated paths. EAN barcodes are validated by length, digits and check digit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace BraroZo.Controls
{
    /// <summary>
    /// Параметры события с одним значением.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public static class EventExtensions
    {
        public static void Invoke<T>(this EventHandler<EventArgs<T>> handler, object sender, T value)
        {
            // With a null handler the whole call is skipped, including creating the EventArgs, so
            // raising an event with no subscribers costs nothing.
            handler?.Invoke(sender, new EventArgs<T>(value));
        }
    }

    public static class BindableObjectExtensions
    {
        public static T GetValue<T>(this BindableObject bindable, BindableProperty property)
        {
            // A plain cast: it throws InvalidCastException when the stored value is not a T.
            return (T)bindable.GetValue(property);
        }
    }

    /// <summary>
    /// Строка "параметр - значение" в карточке товара и в описании задания; заголовок раздела
    /// занимает всю строку.
    /// </summary>
    public class ParamValue
    {
        public ParamValue(string param, string value, bool isHeader)
        {
            Param = param;
            Value = value;
            IsHeader = isHeader;
        }

        /// <summary>
        /// Read on every access, so MainActivity.BaseControl must be set before any colour or
        /// margin below is used.
        /// </summary>
        private static BaseControl BaseControl => MainActivity.BaseControl;

        public string Param { get; }

        public string Value { get; }

        public bool IsHeader { get; }

        public bool IsParam => !IsHeader;

        public Color ParamColor => IsHeader ? BaseControl.TextColor : BaseControl.TaskParamColor;

        public Color BkgColor => IsHeader ? BaseControl.HeadBkgColor1 : BaseControl.EditColor;

        /// <summary>
        /// Example: with MinSizeEdit 48 the header gets a left margin of 12 and a top margin of 8.
        /// </summary>
        public Thickness HeaderMargin => new Thickness(BaseControl.MinSizeEdit / 4, BaseControl.MinSizeEdit / 6, 0, 0);

        public Thickness TextMargin => new Thickness(BaseControl.MinSizeEdit / 2, 0, 0, 0);

        /// <summary>
        /// Example: with MinSizeEdit 48 this gives 8 left and right and 1 top and bottom.
        /// </summary>
        public Thickness MargPosAddPar => new Thickness(BaseControl.MinSizeEdit / 6, 1, BaseControl.MinSizeEdit / 6, 1);
    }

    /// <summary>
    /// Вариант выбора: текст, доступность, высота строки и индекс размера шрифта.
    /// </summary>
    public class RadioButtonData
    {
        public RadioButtonData(string text, bool isEnabled, double height, int textSizeIndex)
        {
            Text = text;
            IsEnabled = isEnabled;
            Height = height;
            TextSizeIndex = textSizeIndex;
        }

        public string Text { get; }

        public bool IsEnabled { get; }

        public double Height { get; }

        public int TextSizeIndex { get; }
    }

    /// <summary>
    /// Узел классификатора товаров; Tree - путь вида "1.2.5".
    /// </summary>
    public class ClassifierTreeNode
    {
        public ClassifierTreeNode(int id, string text, string tree)
        {
            ID = id;
            Text = text;
            // A null path becomes empty, so IsSubtree never meets a null Tree.
            Tree = tree ?? string.Empty;
            Nodes = new List<ClassifierTreeNode>();
        }

        public int ID { get; }

        public string Text { get; }

        public string Tree { get; }

        public List<ClassifierTreeNode> Nodes { get; }

        /// <summary>
        /// Узел совпадает с node или лежит в его поддереве.
        /// </summary>
        public bool IsSubtree(ClassifierTreeNode node)
        {
            // An empty path on the other node matches nothing, not even a node with the same empty
            // path.
            if (node == null || string.IsNullOrEmpty(node.Tree))
                return false;
            // Appending the delimiter blocks false prefix matches: "1.2.5" lies under "1.2", but
            // "1.25" does not, because it does not start with "1.2.".
            return Tree == node.Tree || Tree.StartsWith(node.Tree + ClassifierConsts.LevelDelimiter);
        }
    }

    public enum AlarmTask
    {
        Uknown,
        Today,
        OverDue,
        NotSet
    }

    /// <summary>
    /// Режим работы (SelectModeWorkModel): Test - промо контур, SandBox - тестовый.
    /// </summary>
    public enum ModeWork
    {
        Main = 0,
        Test = 1,
        SandBox = 2
    }

    public static class BarcodeRecognizer
    {
        public static bool IsEAN13(string code)
        {
            return IsEAN(code, BarcodeFormat.EAN13Length);
        }

        public static bool IsEAN8(string code)
        {
            return IsEAN(code, BarcodeFormat.EAN8Length);
        }

        // цифры нужной длины и верная контрольная цифра
        private static bool IsEAN(string code, int length)
        {
            // Rejects null, a wrong length and any character that is not an ASCII digit.
            if (code == null || code.Length != length || !code.All(char.IsAsciiDigit))
                return false;
            int sum = 0;
            // Weights run leftwards from the rightmost data digit: 3, 1, 3, 1 and so on.
            for (int i = 0; i < length - 1; i++)
            {
                int digit = code[length - 2 - i] - '0';
                sum += i % 2 == 0 ? digit * 3 : digit;
            }
            // Example: for "96385074" the data digits 9638507, read right to left as 7,0,5,8,3,6,9
            // with weights 3,1,3,…, sum to 86. (10-6)%10=4 equals the last digit. The outer %10
            // turns a sum that ends in 0 into check digit 0 rather than 10.
            return (10 - sum % 10) % 10 == code[length - 1] - '0';
        }
    }

    /// <summary>
    /// Штрихкод ценника TFT: JSON с именем BlueTooth устройства.
    /// </summary>
    public class TFTPriceJsonBT
    {
        public string name { get; set; }
    }
}
