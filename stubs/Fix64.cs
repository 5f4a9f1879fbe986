// 替代定点数库的 Fix64/Fix3 (全局命名空间): Q32.32 定点数, 只有技能节点用到的成员与运算
using System;

public struct Fix64
{
    private const double Scale = 4294967296.0;
    private readonly long raw;

    private Fix64(long raw) => this.raw = raw;

    public static readonly Fix64 zero = 0, one = 1, hundred = 100;

    public static Fix64 New(int value) => value;

    public static Fix64 New(float value) => value;

    public static Fix64 Floor(Fix64 value) => new Fix64(value.raw & ~0xFFFFFFFFL);

    public int int_value => (int)(raw >> 32);

    public static implicit operator Fix64(int value) => new Fix64((long)value << 32);

    public static implicit operator Fix64(float value) => new Fix64((long)(value * Scale));

    public static explicit operator double(Fix64 value) => value.raw / Scale;

    public static Fix64 operator +(Fix64 a, Fix64 b) => new Fix64(a.raw + b.raw);

    public static Fix64 operator -(Fix64 a, Fix64 b) => new Fix64(a.raw - b.raw);

    public static Fix64 operator *(Fix64 a, Fix64 b) => new Fix64((long)((Int128)a.raw * b.raw >> 32));

    public static Fix64 operator /(Fix64 a, Fix64 b) => new Fix64((long)(((Int128)a.raw << 32) / b.raw));

    public static bool operator ==(Fix64 a, Fix64 b) => a.raw == b.raw;

    public static bool operator !=(Fix64 a, Fix64 b) => a.raw != b.raw;

    public static bool operator <(Fix64 a, Fix64 b) => a.raw < b.raw;

    public static bool operator >(Fix64 a, Fix64 b) => a.raw > b.raw;

    public static bool operator <=(Fix64 a, Fix64 b) => a.raw <= b.raw;

    public static bool operator >=(Fix64 a, Fix64 b) => a.raw >= b.raw;

    public override bool Equals(object obj) => obj is Fix64 other && other.raw == raw;

    public override int GetHashCode() => raw.GetHashCode();
}

public struct Fix3
{
    public Fix64 x, y, z;
}
