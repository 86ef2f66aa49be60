/*
 * Answers every type-descriptor request with the one descriptor given at construction, whatever
 * objectType and instance are.
 */
using System;
using System.ComponentModel;

namespace PMSExtensions.PmsReflection.PmsTypeDescriptor;

public class PmsTypeDescriptorProvider : TypeDescriptionProvider
{
    private readonly ICustomTypeDescriptor _customTypeDescriptor;

    public PmsTypeDescriptorProvider(ICustomTypeDescriptor customTypeDescriptor)
    {
        _customTypeDescriptor = customTypeDescriptor;
    }

    public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
    {
        return _customTypeDescriptor;
    }
}
