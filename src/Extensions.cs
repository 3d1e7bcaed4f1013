/*
 * Null-propagating helpers that let calls on possibly null reference values be chained, e.g.
 * x.As<T>().If(check).Do(use).Else(fallback). Each step passes null through untouched, and only
 * the final fallback step acts once the chain has become null.
 */
using System;

public static class Extensions
{
    public static T As<T>( this object obj ) where T : class
    {
        return obj as T;
    }

    public static R With<T, R>( this T instance, Func<T, R> function ) where T : class where R : class
    {
        if ( instance != null )
        {
            return function.Invoke( instance );
        }

        return null;
    }

    public static T Do<T>( this T instance, Action<T> action ) where T : class
    {
        if ( instance != null )
        {
            action.Invoke( instance );

            return instance;
        }

        return null;
    }

    public static T If<T>( this T instance, Predicate<T> predicate ) where T : class
    {
        if ( instance != null )
        {
            return predicate.Invoke( instance ) ? instance : null;
        }

        return null;
    }

    public static T Else<T>( this T instance, Action action ) where T : class
    {
        if ( instance == null )
        {
            action.Invoke();
        }

        return instance;
    }
}
