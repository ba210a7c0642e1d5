using System;

namespace Common.Utilities.Annotations
{
    /// <summary>
    /// Indicates that the marked method builds string by format pattern and (optional) arguments.
    /// Parameter, which contains format string, should be given in constructor.
    /// The format string should be in <see cref="string.Format(IFormatProvider,string,object[])"/>-like form
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method,
        AllowMultiple = false, Inherited = true)]
    sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// Specifies which parameter of an annotated method should be treated as format-string
        /// </summary>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        public string FormatParameterName { get; private set; }
    }   

    /// <summary>
    /// Indicates that the function argument should be string literal and match one of the parameters
    /// of the caller function. For example, <see cref="ArgumentNullException"/> has such parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    /// <summary>
    /// Set to true when built with no argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    sealed class LocalizationRequiredAttribute : Attribute
    {
        public LocalizationRequiredAttribute()
            : this(true)
        {
        }

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        public bool Required { get; private set; }
    }

    /// <summary>
    /// The attribute marks itself, so the base-type restriction it describes also applies to where
    /// it can be used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [BaseTypeRequired(typeof(Attribute))]
    sealed class BaseTypeRequiredAttribute : Attribute
    {
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        [NotNull]
        public Type BaseType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    sealed class InstantHandleAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that calling marked method has no observable effect
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    sealed class PureAttribute : Attribute
    {
    }

    #region ASP.NET MVC attributes

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// The format argument is not stored; these attributes carry meaning only by being present.
        /// </summary>
        public AspMvcAreaMasterLocationFormatAttribute(string format)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaViewLocationFormatAttribute(string format)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaPartialViewLocationFormatAttribute(string format)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    sealed class AspMvcMasterLocationFormatAttribute : Attribute
    {
        public AspMvcMasterLocationFormatAttribute(string format)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcPartialViewLocationFormatAttribute(string format)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    sealed class AspMvcViewLocationFormatAttribute : Attribute
    {
        public AspMvcViewLocationFormatAttribute(string format)
        {
        }
    }

    /// <summary>
    /// Indicates that the marked parameter is an MVC master.
    /// Use this attribute for custom wrappers similar to <see cref="System.Web.Mvc.Controller.View(string,string)"/>
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    sealed class AspMvcMasterAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the marked parameter is an MVC model type.
    /// Use this attribute for custom wrappers similar to <see cref="System.Web.Mvc.Controller.View(string,object)"/>
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    sealed class AspMvcModelTypeAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the marked parameter is an MVC partial view.
    /// It could be file path or name of <see cref="PartialViewResult"/>.
    /// The parameter type may by string or <see cref="PartialViewResult"/>.
    /// Use this attribute for custom wrappers similar to
    /// <see cref="System.Web.Mvc.Html.RenderPartialExtensions.RenderPartial(System.Web.Mvc.HtmlHelper,string)"/>
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    sealed class AspMvcPartialViewAttribute : PathReferenceAttribute
    {
    }

    /// <summary>
    /// Allows disabling inspections for MVC views within a class or a method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    sealed class AspMvcSupressViewErrorAttribute : Attribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute. Indicates that the marked parameter is an MVC display template.
    /// Use this attribute for custom wrappers similar to
    /// <see cref="System.Web.Mvc.Html.DisplayExtensions.DisplayForModel(System.Web.Mvc.HtmlHelper,string)"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    sealed class AspMvcDisplayTemplateAttribute : Attribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute. Indicates that the marked parameter is an MVC editor template.
    /// Use this attribute for custom wrappers similar to
    /// <see cref="System.Web.Mvc.Html.EditorExtensions.EditorForModel(System.Web.Mvc.HtmlHelper,string)"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    sealed class AspMvcEditorTemplateAttribute : Attribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute. Indicates that the marked parameter is an MVC template.
    /// Use this attribute for custom wrappers similar to
    /// <see cref="System.Web.Mvc.ControllerExtensions.TryUpdateModel(System.Web.Mvc.Controller,object,string)"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    sealed class AspMvcTemplateAttribute : Attribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute. Indicates that the marked parameter is an MVC view component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    sealed class AspMvcViewAttribute : PathReferenceAttribute
    {
    }

    /// <summary>
    /// ASP.NET MVC attribute. Indicates that the marked parameter is an MVC action.
    /// Use this attribute for custom wrappers similar to
    /// <see cref="System.Web.Mvc.Html.ChildActionExtensions.RenderAction(System.Web.Mvc.HtmlHelper,string)"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    sealed class AspMvcActionSelectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    sealed class RazorSectionAttribute : Attribute
    {
    }

    #endregion
}
