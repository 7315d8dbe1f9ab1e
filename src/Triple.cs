/*
 * Holds a three-state answer (yes, no or unsure) as three serialized flags. The constructors and
 * the yes and no setters leave exactly one flag set, and clearing yes or no falls back to unsure.
 * Equality, == and hashing compare all three flags. The static Yes, No and Unsure properties
 * return a new instance on each read.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class Triple
{
    [SerializeField]
    private bool m_yes;
    [SerializeField]
    private bool m_no;
    [SerializeField]
    private bool m_unsure;

    public Triple()
    {
        m_yes = false;
        m_no = false;
        m_unsure = true;
    }

    public Triple(bool yesValue)
    {
        m_yes = yesValue;
        m_no = !yesValue;
        m_unsure = false;
    }

    [SerializeField]
    public bool yes
    {
        get { return m_yes; }
        set
        {
            m_yes = value;
            m_no = false;
            m_unsure = !value;
        }
    }

    public bool no
    {
        get { return m_no; }
        set
        {
            m_no = value;
            m_yes = false;
            m_unsure = !value;
        }
    }

    public bool unsure
    {
        get { return m_unsure; }
        // Setting false clears all three flags. ToString then still prints Unsure, but Equals and
        // == see a value that differs from Triple.Unsure.
        set
        {
            m_yes = false;
            m_no = false;
            m_unsure = value;
        }
    }

    public static Triple Yes
    {
        get { return new Triple(true); }
    }

    public static Triple No
    {
        get { return new Triple(false); }
    }

    public static Triple Unsure
    {
        get { return new Triple(); }
    }

    public override string ToString()
    {
        // Checks yes, then no, so every other combination of flags, including all false, prints
        // Unsure.
        if (yes)
            return "Yes";
        else if (no)
            return "No";
        return "Unsure";
    }

    public override bool Equals(System.Object obj)
    {
        // If parameter is null return false.
        if (obj == null)
        {
            return false;
        }

        // If parameter cannot be cast to Triple return false.
        Triple triple = obj as Triple;
        // The cast to object makes this a reference check rather than a call to the overloaded ==
        // operator.
        if ((System.Object)triple == null)
        {
            return false;
        }

        return (m_yes == triple.m_yes) && (m_no == triple.m_no) && (m_unsure == triple.m_unsure);
    }

    public bool Equals(Triple t)
    {
        // If parameter is null return false:
        if ((object)t == null)
        {
            return false;
        }

        return (m_yes == t.m_yes) && (m_no == t.m_no) && (m_unsure == t.m_unsure);
    }

    public override int GetHashCode()
    {
        // Each flag takes its own bit, so Yes hashes to 1, No to 2 and Unsure to 4.
        return (m_yes ? 1 : 0) | (m_no ? 2 : 0) | (m_unsure ? 4 : 0);
    }

    public static bool operator ==(Triple a, Triple b)
    {
        // Covers two nulls or the same instance before the one-null check below.
        if (System.Object.ReferenceEquals(a, b))
        {
            return true;
        }

        // Casts to object so the overloaded operator does not call itself.
        if (((object)a == null) || ((object)b == null))
        {
            return false;
        }

        return (a.m_yes == b.m_yes) && (a.m_no == b.m_no) && (a.m_unsure == b.m_unsure);
    }

    public static bool operator !=(Triple a, Triple b)
    {
        return !(a == b);
    }
}
