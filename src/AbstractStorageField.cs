/*
 * An empty attribute that only marks the code it is applied to.
 */
using System;

public class AbstractStorageField : System.Attribute
{
    public AbstractStorageField() : base() { }
}
