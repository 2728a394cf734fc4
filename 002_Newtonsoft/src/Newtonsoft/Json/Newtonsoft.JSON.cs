using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;

namespace Newtonsoft.Json
{
	/// <summary>
	/// Instructs the <see cref="JsonSerializer"/> how to serialize the collection.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
	public abstract class JsonContainerAttribute : Attribute
	{
		internal bool? _isReference;

		/// <summary>
		/// Gets or sets the id.
		/// </summary>
		/// <value>The id.</value>
		public string Id { get; set; }

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets a value that indicates whether to preserve object references.
		/// </summary>
		/// <value>
		/// 	<c>true</c> to keep object reference; otherwise, <c>false</c>. The default is <c>false</c>.
		/// </value>
		public bool IsReference
		{
			get => (_isReference ?? false);
			set => _isReference = value;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JsonContainerAttribute"/> class.
		/// </summary>
		protected JsonContainerAttribute()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JsonContainerAttribute"/> class with the specified container id.
		/// </summary>
		/// <param name="id">The container id.</param>
		protected JsonContainerAttribute(string id)
		{
			this.Id = id;
		}
	}

	/// <summary>
	/// Instructs the <see cref="JsonSerializer"/> how to serialize the collection.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
	public sealed class JsonArrayAttribute : JsonContainerAttribute
	{
		private bool _allowNullItems;

		/// <summary>
		/// Gets or set a value indicating whether null items are allowed when deserializing into a read-only array.
		/// </summary>
		/// <value><c>true</c> if null items are allowed when deserializing into a read-only array; otherwise, <c>false</c>.</value>
		public bool AllowNullItems
		{
			get => _allowNullItems;
			set => _allowNullItems = value;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JsonArrayAttribute"/> class.
		/// </summary>
		public JsonArrayAttribute()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JsonArrayAttribute"/> class with a flag indicating whether the array can contain null items
		/// </summary>
		/// <param name="allowNullItems">A flag indicating whether the array can contain null items.</param>
		public JsonArrayAttribute(bool allowNullItems)
		{
			this._allowNullItems = allowNullItems;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JsonArrayAttribute"/> class with the specified container Id.
		/// </summary>
		/// <param name="id">The container Id.</param>
		public JsonArrayAttribute(string id) : base(id)
		{
		}
	}

	/// <summary>
	/// Instructs the <see cref="JsonSerializer"/> to use the specified constructor when deserializing that object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = false)]
	public sealed class JsonConstructorAttribute : Attribute
	{
	}
}
