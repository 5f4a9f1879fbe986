// 替代 Unity 编辑器的检视面板特性库: 这些特性与 PopupValues/SerializedFieldList 只保存参数, 读取它们的编辑器不在服务器上
using System;
using System.Collections.Generic;

public class CustomLabelAttribute : Attribute
{
    public string Label;
    public CustomLabelAttribute(string label) => Label = label;
}

public class PopupAttribute : Attribute
{
    public object Values;
    public string[] Options;
    public string ValuesSource;
    public bool AutoUpdate;
    public PopupAttribute(int[] values, string[] options) => (Values, Options) = (values, options);
    public PopupAttribute(string[] values, string[] options) => (Values, Options) = (values, options);
    public PopupAttribute(string valuesSource, bool autoUpdate) => (ValuesSource, AutoUpdate) = (valuesSource, autoUpdate);
}

public enum BoolTest
{
    ShowIfTrue,
    ShowIfFalse,
}

public class ConditionalAttribute : Attribute
{
    public string ValueSource;
    public BoolTest Test;
    public ConditionalAttribute(string valueSource, BoolTest test) => (ValueSource, Test) = (valueSource, test);
}

public class ChangeTriggerAttribute : Attribute
{
    public string Method;
    public ChangeTriggerAttribute(string method) => Method = method;
}

public class NodeMenuLabelAttribute : Attribute
{
    public string Label;
    public NodeMenuLabelAttribute(string label) => Label = label;
}

public class SerializeFieldListAttribute : Attribute
{
    public string EmptyLabel { get; set; }
    public string CustomLabel { get; set; }
}

public class PopupValues<T>
{
    public List<T> Values = new List<T>();
    public List<string> Options = new List<string>();
}

[Serializable]
public class SerializedFieldList<T> : List<T>
{
}
